/*
 * Fetches each invoice's line details from the Portal das Finanças detail page, pulls the JSON
 * array out of an inline script and sends every line to the IVA or IS handler with a sign. It also
 * writes the output and log files for one run. All these files share one name stem: the first nine
 * characters of NifUser, then DataIni and DataFim with their hyphens removed, so NifUser must have
 * at least nine characters. GravaFicheiro writes the results gathered in Registos, Faturas and
 * AVerde.
 */
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;



namespace eFaturaWPF
{

    partial class EFatura : NotificationProcess
    {

        
        public void AtualizaDados(Fatura fat, HttpClient hc)
        {
            // Slashes in the emission date become hyphens, so a date written as d/m/y is sent as
            // d-m-y.
            string url = string.Format("https://faturas.portaldasfinancas.gov.pt/detalheDocumentoAdquirente.action?idDocumento={0}&dataEmissaoDocumento={1}", fat.idDocumento.Trim(), fat.dataEmissaoDocumento.Trim().Replace("/", "-"));

            Task<string> pagina = hc.GetStringAsync(url);

            HtmlDocument htmldoc = new HtmlDocument();
            // Result blocks until the whole page has downloaded.
            htmldoc.LoadHtml(pagina.Result);
            var script = htmldoc.DocumentNode
                  .Descendants()
                  .Where((n) => n.Name == "script" && n.InnerText.Contains("dadosLinhasDocumento"))
                  .First()
                  .InnerText;

            // Dot does not match a newline, so the greedy group runs to the last semicolon on that
            // line. For "dadosLinhasDocumento = [{…}];" it captures "[{…}]", which JArray then
            // parses.
            string pattern = "dadosLinhasDocumento = \\{?(.*)}?\\;";

            Match match = Regex.Matches(script, pattern)[0];

            JArray linhas = JArray.Parse(match.Groups[1].Value);
            // Only errors raised while handling the lines are logged here. A failed download, a
            // missing script or a missing match throws to the caller.
            try
            {
                foreach (JToken item in linhas)
                {
                    // Lines marked "D" in indicadorDebitoCredito get sign -1. All other lines keep
                    // +1.
                    int sinal = 1;
                    // A tipoTaxaIva of IVA, NS or null goes to the IVA handler. Lines of any other
                    // type except IS are skipped.
                    if (((dynamic)item).tipoTaxaIva == "IVA" | ((dynamic)item).tipoTaxaIva == null | ((dynamic)item).tipoTaxaIva == "NS")
                    {
                        if (((dynamic)item).indicadorDebitoCredito == "D")
                        {
                            sinal = -1;
                        }
                        TrataLinhaIVA(fat, item, sinal);
                    }
                    else
                    {
                        if (((dynamic)item).tipoTaxaIva == "IS")
                        {
                            if (((dynamic)item).indicadorDebitoCredito == "D")
                            {
                                sinal = -1;
                            }
                            TrataLinhaIS(fat, item, sinal);
                        }
                    }
                    


                }
            }
            catch (Exception e)
            {
                // The .tst log is opened in append mode, so errors from all documents build up in
                // one file.
                using (StreamWriter writer = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".tst", true, Encoding.GetEncoding(1252), 1024))
                {
                    writer.WriteLine("Ocorreu um erro na importaçao do documento {0} de {1}, \n{2}", fat.numerodocumento, fat.dataEmissaoDocumento, e.Message);
                    writer.Close();
                }
            }

        }
   

        public void GravaFicheiro()
        {

            // Records are written to the CSV sorted by emission date.
            var ordenados = Registos.OrderBy(cc => cc.dataEmissaoDocumento);

            Library.CreateCSV(ordenados, NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".csv");


            // Opened with append false, so each run replaces the summary in the .txt file.
            using (StreamWriter writer = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".txt", false, Encoding.GetEncoding(1252), 1024))
            {
                writer.WriteLine("Importação Terminada. Foram importados " + Faturas.Count.ToString() + " documentos, dos quais " + AVerde.Count.ToString() + " são Recibos Verdes.");
            }

            // If a .log file exists, it is opened in Notepad and deleted after a two-second pause.
            if (File.Exists(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".log"))
            {
                Process.Start("notepad.exe", NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".log");
                Thread.Sleep(2000);
                File.Delete(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".log");
            }
       
        }

        public void GeraErro(Exception e, string erro)
        {
            // Appends the message to the same .csv file that GravaFicheiro writes. The
            // InnerException text is empty when there is none.
            using (StreamWriter sw = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".csv", true))
            {
                sw.Write(erro + "\n" + e.Message + "\n" + e.InnerException?.Message);
            }
        }

        public void GeraErroOla(string erro)
        {
            using (StreamWriter sw = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".ola", true))
            {
                sw.Write(erro + "\n");
            }
        }


        public void GeraErroCatch(Exception erro)
        {
            using (StreamWriter sw = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".csv", true))
            {
                sw.Write("Erro!!\n" + erro.Message + "\n" + erro.InnerException?.Message);
            }

            // Overwrites the .txt summary, so the error message takes the place of any earlier
            // summary.
            using (StreamWriter writer = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".txt", false, Encoding.GetEncoding(1252), 1024))
            {
                writer.WriteLine("Erro!!\n" + erro.Message + "\n" + erro.InnerException?.Message);
            }
        }

    }
       



}
