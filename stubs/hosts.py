#!/usr/bin/env python3
"""Stand-in for the hosts JallaNix SRSync calls over HTTP, all on this machine (port 80 by default):
- /a.php: the Citius insolvency search, answering from DADOS/citius.json, a list of announcements
  {"data": "YYYY-MM-DD", "sistema": "True"|"False", "pessoas": [{"papel": "Insolvente", "nome": "...", "nif": "..."}]};
- /relatorios/NAME: the condominium web application's report NAME, computed from DADOS/NAME.txt,
  lines "condominio;pagador;YYYYMMDD;descricao;valor" (a debt is negative);
- /notificacoes.php: the LaundryOS notification page, keeping each post in DADOS/notificacoes.txt;
- /FanController.php and /NetController.php: the laundry's fan/router controller (a device), keeping the
  last s1, s2 and P9_41 sent in DADOS/controlador.json and answering them.
Usage: python3 hosts.py DADOS [PORT]"""
import datetime, html, json, os, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit, unquote

DADOS = sys.argv[1]
lock = threading.Lock()


def ler_json(nome, vazio):
    caminho = os.path.join(DADOS, nome)
    if not os.path.exists(caminho):
        return vazio
    with open(caminho, encoding="utf-8") as f:
        return json.load(f)


def encontra(pessoa, nome, modo):
    if not nome:
        return False
    if modo == "nif":
        return pessoa.get("nif", "") == nome
    return nome.lower() in pessoa["nome"].lower()


def citius(q):
    nome, modo = q.get("nome", ""), q.get("modo", "nome")
    anuncios = ler_json("citius.json", [])
    if q.get("verbose") != "1":
        return "TRUE" if any(p["papel"] == "Insolvente" and encontra(p, nome, modo)
                             for a in anuncios for p in a["pessoas"]) else "FALSE"
    desde = (datetime.date.today() - datetime.timedelta(days=30)).isoformat()
    divs = []
    for a in anuncios:
        if q.get("filtro") == "30" and a["data"] < desde:
            continue
        if a.get("sistema", "True") != q.get("sistema", "True"):
            continue
        if not any(encontra(p, nome, modo) for p in a["pessoas"]):
            continue
        spans = []
        for p in a["pessoas"]:
            texto = "<b>%s:</b> %s" % (html.escape(p["papel"]), html.escape(p["nome"]))
            if p["papel"] == "Insolvente":
                texto += " NIF/NIPC: %s" % html.escape(p.get("nif", ""))
            spans.append("<span><span>%s</span></span>" % texto)
        divs.append('<div class="resultadocdital">%s</div>' % "".join(spans))
    return "<html><body>%s</body></html>" % "".join(divs)


def relatorio(nome, q):
    caminho = os.path.join(DADOS, os.path.basename(nome) + ".txt")
    if not os.path.exists(caminho):
        return None
    colunas = (("Data", 20, "l"), ("Descrição", 60, "l"), ("Valor", 20, "r"))
    xml = ["<lines><header>"]
    xml += ["<col><nome>%s</nome><size>%d</size><align>%s</align></col>" % c for c in colunas]
    xml.append("</header>")
    saldo = 0.0
    with open(caminho, encoding="utf-8") as f:
        for linha in f:
            campos = linha.rstrip("\n").split(";")
            if len(campos) != 5:
                continue
            condominio, pagador, data, descricao, valor = campos
            if (condominio, pagador) == (q.get("condominio"), q.get("pagador")) and q.get("inicio", "") <= data <= q.get("fim", ""):
                saldo += float(valor)
                xml.append("<line><data>%s-%s-%s</data><descricao>%s</descricao><valor>%.2f</valor></line>"
                           % (data[:4], data[4:6], data[6:], html.escape(descricao), float(valor)))
    xml.append("<acum><Saldo>%.2f</Saldo></acum></lines>" % saldo)
    return "".join(xml)


class Handler(BaseHTTPRequestHandler):
    def responde(self, codigo, corpo, tipo="text/html; charset=utf-8"):
        dados = corpo.encode("utf-8")
        self.send_response(codigo)
        self.send_header("Content-Type", tipo)
        self.send_header("Content-Length", str(len(dados)))
        self.end_headers()
        self.wfile.write(dados)

    def do_GET(self):
        partes = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(partes.query).items()}
        caminho = unquote(partes.path)
        if caminho == "/a.php":
            return self.responde(200, citius(q))
        if caminho.startswith("/relatorios/"):
            xml = relatorio(caminho[len("/relatorios/"):], q)
            return self.responde(200, xml, "text/xml; charset=utf-8") if xml is not None else self.responde(404, "")
        if caminho in ("/FanController.php", "/NetController.php"):
            with lock:
                estado = ler_json("controlador.json", {})
                estado.update({k: v for k, v in q.items() if k in ("s1", "s2", "P9_41")})
                with open(os.path.join(DADOS, "controlador.json"), "w", encoding="utf-8") as f:
                    json.dump(estado, f)
            return self.responde(200, json.dumps(estado), "application/json")
        self.responde(404, "")

    def do_POST(self):
        corpo = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("cp1252")
        if urlsplit(self.path).path != "/notificacoes.php":
            return self.responde(404, "")
        q = {k: v[0] for k, v in parse_qs(corpo).items()}
        with lock, open(os.path.join(DADOS, "notificacoes.txt"), "a", encoding="utf-8") as f:
            f.write("%s;%s\n" % (q.get("reasonID", ""), q.get("dthora", "")))
        self.responde(200, "OK")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    os.makedirs(DADOS, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 80), Handler).serve_forever()
