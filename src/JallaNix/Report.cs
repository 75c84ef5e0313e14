/*
 * Turns an XML report string into an iTextSharp PDF table in one forward XmlReader pass. A header
 * block fixes column widths and alignments, line elements add data rows, and acum elements add
 * label-and-amount total rows. Alignments reach the data rows through a dictionary keyed by
 * zero-based column index. Elements must come in the order header, line, acum, as each loop runs
 * only while the reader sits on its element name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;


namespace JallaNix
{
    public class Report
    {
        /// <summary>
        /// Returns null, not a table, when the header element is missing or a Saldo total is
        /// positive, so callers must check the result.
        /// </summary>
        public PdfPTable convertXMLtoHTML(string xmlString)
        {
            List<float> colsSize = new List<float>();
            bool sizeFound = false;
            PdfPTable datatable;
            List<PdfPCell> headCols = new List<PdfPCell>();
            Dictionary<int, int> alignments = new Dictionary<int, int>();
            // Starts at -1 so each nome's increment makes the first column index 0, the same way
            // the data rows count.
            int columnPos = -1;
            using (var head = XmlReader.Create(new StringReader(xmlString)))
            {
                head.ReadStartElement("lines");
                try
                {
                    head.ReadStartElement("header");
                }
                catch (XmlException)
                {
                    return null;
                }

                // ReadFrom consumes one whole column element and moves the reader to the next
                // node, so the loop ends at the header end tag.
                while (head.Name != "header")
                {
                    sizeFound = false;
                    
                    var hd = (XElement)XNode.ReadFrom(head);
                    PdfPCell headCol = null;
                    

                    foreach (XElement header in hd.Elements())
                    {
                        if (header.Name == "size")
                        {
                            colsSize.Add(float.Parse(header.Value));
                            sizeFound=true;
                        }
                        else if (header.Name == "nome")
                        {
                            headCol = new PdfPCell(new Phrase(header.Value, new Font(Font.FontFamily.HELVETICA, 8, Font.BOLD, BaseColor.BLACK)));
                            headCol.Border = PdfPCell.BOTTOM_BORDER | PdfPCell.TOP_BORDER;
                            headCols.Add(headCol);
                            columnPos++;
                        }
                        else if (header.Name == "align" && headCol != null)
                        {
                            // Counts only after a nome in the same column element; a second align
                            // for one column makes Dictionary.Add throw.
                            alignments.Add(columnPos, header.Value == "l" ? Element.ALIGN_LEFT : header.Value == "c" ? Element.ALIGN_CENTER : header.Value == "r" ? Element.ALIGN_RIGHT : Element.ALIGN_LEFT);
                            headCol.HorizontalAlignment = alignments[columnPos];
                        }
                    }

                    // Keeps one width per column element; a column with no size gets relative
                    // width 5.
                    if (!sizeFound)
                    {
                        //No Column Size in header
                        colsSize.Add(5);
                    }

                }

                
                head.ReadEndElement();

                // Widths are relative: sizes 10 and a missing one give {10, 5}, so the first
                // column gets two thirds of the full width.
                datatable = new PdfPTable(colsSize.ToArray());
                datatable.WidthPercentage = 100;
                 
                // Header cells fill the first row; the table wraps to a new row after
                // colsSize.Count cells.
                foreach (PdfPCell hc in headCols)
                {
                    datatable.AddCell(hc);
                }

                while (head.Name == "line")
                {
                    var line = (XElement)XNode.ReadFrom(head);

                    columnPos = 0;
                    foreach (XElement l in line.Elements())
                    {
                        PdfPCell lincol = new PdfPCell(new Phrase(l.Value, new Font(Font.FontFamily.HELVETICA, 8, Font.NORMAL, BaseColor.BLACK)));
                        lincol.Border = PdfPCell.NO_BORDER;
                        if (alignments.ContainsKey(columnPos))
                        {
                            lincol.HorizontalAlignment = alignments[columnPos];
                        }
                        else
                        {
                            lincol.HorizontalAlignment = Element.ALIGN_LEFT;
                        }
                        datatable.AddCell(lincol);
                        columnPos++;
                    }

                }

                //One line per "acum". Assumes that when acumulating, only the fields are in the result
                //if "Saldo" is greater than 0, Cancel Hack, better more info that incomplete information...
                bool first = false;

                // Each acum child becomes one row of colsSize.Count - 2 blank cells plus its name
                // and value; with 5 columns that is 3 blanks, then label and amount.
                while (head.Name == "acum")
                {
                    var acum = (XElement)XNode.ReadFrom(head);

                    foreach (XElement haac in acum.Elements())
                    {
                        // A positive Saldo discards the whole table, rows already built included;
                        // a non-numeric or non-positive Saldo prints like any other total.
                        if (haac.Name.LocalName=="Saldo" && Double.TryParse(haac.Value, out Double saldo) && saldo > 0)
                        {
                            return null;
                        }

                        //write empty cells to fill up line... minus position of total acumulated 2 columns
                        for (int i=0, l= (colsSize.Count-2); i< l; i++)
                        {
                            PdfPCell emptyCell = new PdfPCell(new Phrase("", new Font(Font.FontFamily.HELVETICA, 8, Font.NORMAL, BaseColor.BLACK)));
                            // Only the first total row, built while first is still false, gets a
                            // top border separating it from the data rows.
                            emptyCell.Border = first ? PdfPCell.NO_BORDER : PdfPCell.TOP_BORDER;
                            datatable.AddCell(emptyCell);
                        }

                        //Add Title of Acumulated value, ex: Reembolso, R/S, Englobado...
                        PdfPCell lincolAcu = new PdfPCell(new Phrase(haac.Name.ToString(), new Font(Font.FontFamily.HELVETICA, 8, Font.BOLD, BaseColor.BLACK)));
                        lincolAcu.Border = first ? PdfPCell.NO_BORDER : PdfPCell.TOP_BORDER;
                        lincolAcu.HorizontalAlignment = Element.ALIGN_RIGHT;
                        datatable.AddCell(lincolAcu);

                        //Add amount column
                        lincolAcu = new PdfPCell(new Phrase(haac.Value, new Font(Font.FontFamily.HELVETICA, 8, Font.NORMAL, BaseColor.BLACK)));
                        lincolAcu.Border = first ? PdfPCell.NO_BORDER : PdfPCell.TOP_BORDER;
                        lincolAcu.HorizontalAlignment = Element.ALIGN_RIGHT;
                        datatable.AddCell(lincolAcu);
                        first = true;
                    }


                }

                // Expects the reader to be on the closing lines tag here; if it sits on any other
                // element, this throws.
                head.ReadEndElement();
            }
            return datatable;

        }
    }
}
