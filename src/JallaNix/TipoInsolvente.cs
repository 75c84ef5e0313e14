/*
 * Three kinds with explicit values 0, 1 and 2, fixing each integer.
 */
namespace JallaNix
{
    public enum TipoInsolvente
    {
        Insolvente = 0,
        Credor = 1,
        Outro = 2
    }
}
