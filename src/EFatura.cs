/*
 * Logs in to the tax authority portal with the tax number, password and date range given on the
 * command line. It then downloads the acquirer's document headers for that range as JSON and fills
 * the shared Faturas list, and fetches line details for each document in that list. The expected
 * order is IsAutenticated (which runs LigaAT), then FaturaHeaderColect, then FaturaLineColect, all
 * on the same HttpClient. Properties raise change notifications so a bound view can show status,
 * counts and progress. A rejected login writes a .csv file, and per-document failures are appended
 * to a .log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;
using System.Web;


namespace eFaturaWPF
{
    partial class EFatura : NotificationProcess
    {
        private string _status = "A autorizar...";
        private string _userName = "Nome empresa";
        private string _nifUser = "999999990";

        private string _passuser;
        private string _dataini = "0000-00-00";
        private string _datafim = "9999-99-99";
        private string _numDoc = "A ler registos...";
        private string _numVerdes = "0";
        private int _pValue = 0;
        private int _pMaxValue = 0;
        private string _pVisible = "Hidden";

        /// <summary>
        /// Stays empty unless IsAutenticated finds an error message in the login result page, so
        /// callers can test it after that call.
        /// </summary>
        public string errorMessage = "";


        public string Status { get { return _status; } set { _status = value; RaisePropertyChanged("Status"); } }

        public string UserName { get { return _userName; } set { _userName = value; RaisePropertyChanged("UserName"); } }

        public string NifUser { get { return _nifUser; } set { _nifUser = value; RaisePropertyChanged("NifUser"); } }

        public string PassUser { get { return _passuser; } set { _passuser = value; RaisePropertyChanged("PassUser"); } }

        public string DataIni { get { return _dataini; } set { _dataini = value; RaisePropertyChanged("DataIni"); } }

        public string DataFim { get { return _datafim; } set { _datafim = value; RaisePropertyChanged("DataFim"); } }

        public string NumDoc { get { return _numDoc; } set { _numDoc = value; RaisePropertyChanged("NumDoc"); } }

        public string NumVerdes { get { return _numVerdes; } set { _numVerdes = value; RaisePropertyChanged("NumVerdes"); } }

        public int PValue { get { return _pValue; } set { _pValue = value; RaisePropertyChanged("PValue"); } }

        /// <summary>
        /// Setting 0 hides the progress bar and any positive value shows it. A negative value
        /// leaves PVisible unchanged.
        /// </summary>
        public int PMaxValue { get { return _pMaxValue; } set { _pMaxValue = value; if (_pMaxValue == 0) { PVisible = "Hidden"; } else if (_pMaxValue > 0) { PVisible = "Visible"; } RaisePropertyChanged("PMaxValue"); } }

        public string PVisible { get { return _pVisible; } set { _pVisible = value; RaisePropertyChanged("PVisible"); } }

        // Capta dados da invocaçao da aplicaçao
        public EFatura()
        {

            var args = Environment.GetCommandLineArgs();
            // Drops every element equal to the executable path, so the four values below must
            // follow it in order: tax number, password, start date, end date. With fewer arguments
            // the indexing throws.
            args = args.Where(w => w != args[0]).ToArray();
            NifUser = args[0];
            PassUser = args[1];
            DataIni = args[2];
            DataFim = args[3];

        }

        // Determina se temos acesso a AT
        public HtmlDocument IsAutenticated(HttpClient hc)
        {
            HtmlDocument doc = LigaAT(hc);

            // A non-empty error field in the returned page means the portal rejected the
            // credentials. The document is returned either way, so the caller must check
            // errorMessage.
            string responseString = Library.ExtractValueFromModel(doc.ParsedText, "fieldError.errorMsg");
            if (!string.IsNullOrEmpty(responseString))
            {

                errorMessage = GeraErroPass(responseString);
            }
            return doc;
        }

        //Cria ficheiro de erro no caso de nao ser possivel aceder à AT.
        public string GeraErroPass(string passStatus)
        {
            // The file name is the first nine characters of the tax number followed by both dates
            // without dashes. With the defaults this gives "999999990-00000000-99999999.csv". A
            // tax number shorter than nine characters makes Substring throw, and an existing file
            // is overwritten.
            using (StreamWriter swl = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".csv"))
            {
                swl.WriteLine("Password Errada: " + passStatus);

            }
            return passStatus;
        }

        /// <summary>
        /// Fetches the login form, takes the CSRF token from it, and posts the credentials with
        /// that token. It then parses the response HTML. Only the password is URL-encoded before it
        /// is put into the form body.
        /// </summary>
        public HtmlDocument LigaAT(HttpClient hc)
        {
            // Pesquisa inicio de sessao de AT
            var getResult = hc.GetStringAsync("https://www.acesso.gov.pt/jsp/loginRedirectForm.jsp?path=painelAdquirente.action&partID=EFPF");

            // Reading .Result blocks the calling thread until the request completes; on a thread
            // with a synchronization context that the awaited task needs, this can deadlock.
            // Extrai o valor do token para poder submeter o formulario
            string fieldCsrf = Library.ExtractValueFromModel(getResult.Result, "_csrf.token");

            // Submete formulario
            var postResult = hc.PostAsync("https://www.acesso.gov.pt/jsp/submissaoFormularioLogin?path=painelAdquirente.action&partID=EFPF&authVersion=1&selectedAuthMethod=N",
                new StringContent("username=" + NifUser + "&password=" + HttpUtility.UrlEncode(PassUser) + "&_csrf=" + fieldCsrf
                , Encoding.UTF8, "application/x-www-form-urlencoded"));

            // Le pagina resultado
            var getResult2 = postResult.Result.Content.ReadAsStringAsync();

            // Carrega página de resultado
            HtmlDocument doc = new HtmlDocument()
            {
                OptionEmptyCollection = true,
                OptionAutoCloseOnEnd = true,
                OptionWriteEmptyNodes = true
            };
            // The HtmlAgilityPack options set above govern how the result page is parsed before
            // IsAutenticated searches its text.
            doc.LoadHtml(getResult2.Result);
            return doc;
        }

        public void FaturaHeaderColect(HttpClient hc, FormUrlEncodedContent formContent)
        {

            //posta na página de AT a autorizar o acesso
            HttpResponseMessage postAccess = hc.PostAsync("https://faturas.portaldasfinancas.gov.pt/painelAdquirente.action", formContent).Result;

            // Vai buscar os resultados
            dynamic jsonResult = PedeAT(hc, DataIni, DataFim);

            // At 300 or more results the query is split into one request per day. For a 31-day
            // range Days is 30, so Range(0, 31) yields 31 single-day queries. Equal dates yield
            // one query, and an end date before the start makes Range throw.
            if (jsonResult.totalElementos >= 300)
            {
                // Caso os resultados da pesquisa superior a 300. Como a AT nao pagina os resultados, e necessario pesquisar dia a dia.
                Status = "Encontrados " + jsonResult.totalElementos + " documentos. A efectuar pesquisa diária.";
                //Ciclo de pesquisa dia a dia.
                var datesCalculated = Enumerable.Range(0, DateTime.Parse(DataFim).Subtract(DateTime.Parse(DataIni)).Days + 1).Select(d => DateTime.Parse(DataIni).AddDays(d));
                foreach (DateTime day in datesCalculated)
                {
                    jsonResult = PedeAT(hc, day.ToString("yyyy-MM-dd"), day.ToString("yyyy-MM-dd"));
                    CriaLista(jsonResult);
                }

                // In daily mode the count comes from the collected list rather than from the first
                // query's total.
                NumDoc = Faturas.Count.ToString();
                PMaxValue = Faturas.Count;

            }
            else
            {
                // Caso de trabalhar com pesquisa normal.
                NumDoc = jsonResult.totalElementos;
                // Below the threshold the single range query already holds every line, so one
                // CriaLista call is enough.
                CriaLista(jsonResult);
                PMaxValue = Faturas.Count;
            }


        }

        /// <summary>
        /// Dates are inserted into the URL as given and the call blocks on the result. The parsed
        /// JObject is returned as dynamic so callers can read totalElementos and linhas directly.
        /// </summary>
        public dynamic PedeAT(HttpClient hc, string dataini, string datafim)
        {
            // Pede resultado dos documentos à AT
            string getHeaderUrl = string.Format("https://faturas.portaldasfinancas.gov.pt/json/obterDocumentosAdquirente.action?" +
           "dataInicioFilter={0}&dataFimFilter={1}" +
           "&ambitoAquisicaoFilter=+", dataini, datafim);
            var getResult = hc.GetStringAsync(getHeaderUrl);

            //transforma resultado em Json
            dynamic jsonResult = JObject.Parse(getResult.Result);

            return jsonResult;
        }

        /// <summary>
        /// Percorre a lista de documentos e vai buscar o detalhe das linhas.
        /// </summary>
        /// <param name="hc">Instancia atribuida pela classe.</param>
        public void FaturaLineColect(HttpClient hc)
        {

            Status = "A coletar detalhes dos documentos.";
            foreach (Fatura fActualResult in Faturas)
            {
                // Incremented before each attempt, whether or not it succeeds. Starting from 0, it
                // ends equal to the number of documents, which matches the PMaxValue set by the
                // header step.
                PValue++;
                try
                {
                    // A failure here is caught per document, so the loop moves on to the next one.
                    AtualizaDados(fActualResult, hc);
                }
                catch (Exception)
                {
                    Library.MessageBoxWithOkMessage("Nao foi possivel recolher os valores das linhas do seguinte documento:",
                   "Número: " + fActualResult.numerodocumento.Trim()
                   + "\nData: "
                   + fActualResult.dataEmissaoDocumento
                   + "\nEntidade: "
                   + fActualResult.nifEmitente
                   + "\nNome: "
                   + fActualResult.nomeEmitente
                   + "\n\nIrá ser emitido no final um relatório com os erros encontrados.");


                    // Opened in append mode with code page 1252, so each failed document adds an
                    // entry to the same log for this tax number and date range.
                    using (StreamWriter swl = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".log", true, Encoding.GetEncoding(1252), 1024))
                    {
                        swl.WriteLine("Nao foi possivel recolher os valores das linhas do(s) seguinte(s) documento(s): \nId {0} número {1} de {2}.", fActualResult.idDocumento.Trim(), fActualResult.numerodocumento.Trim(), fActualResult.dataEmissaoDocumento);
                        swl.Close();
                    }
                }
            }
        }

        public void CriaLista(dynamic jsonResult)
        {
            // Nothing here clears Faturas, so in daily mode lines from every day's call accumulate
            // in the same list.
            JArray linhas = (JArray)jsonResult.linhas;
            foreach (JToken i in linhas)
            {
                CriaFatura(i, Faturas);
            }

        }
    }
}
