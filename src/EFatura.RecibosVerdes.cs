/*
 * Logs in to the Portuguese tax portal with the user's tax number and password, then fetches the
 * green receipts issued to that user in a date range and adds them to the instance's receipt list.
 * One HttpClient with a shared cookie container carries the session through four steps in order:
 * it reads the login form for its CSRF token, posts the credentials, re-posts the hidden sign-on
 * fields from the login reply to the receipts portal, and calls the JSON search API. Each step
 * blocks on its task before the next begins. Progress and results are reported through Status and
 * NumVerdes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace eFaturaWPF
{
    partial class EFatura : NotificationProcess
    {
        /// <summary>
        /// Reads NifUser, PassUser, DataIni and DataFim from the instance, sets Status and
        /// NumVerdes, and adds receipts to AVerde; errors from the search and mapping are rethrown
        /// after Status is set.
        /// </summary>
        public void AVerdes()
        {
            // Pesquisa AT
            Status = "A pesquisar a existência de recibos verdes.";

            // HTTP REQUEST
            var cookieContainer = new CookieContainer();
            // Cookies set by the login host and the receipts portal are kept here and sent with
            // later requests from the same client, which keeps the steps below in one session.
            var handler = new HttpClientHandler { CookieContainer = cookieContainer, UseCookies = true, UseDefaultCredentials = false };

            System.Net.ServicePointManager.Expect100Continue = true;
            // These ServicePointManager settings apply to the whole process, not just this client,
            // so later connections elsewhere in the program also use TLS 1.2.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var client = new HttpClient(handler);
            // The login form must be fetched first: its CSRF token and the cookies set with it are
            // what the credential post below is checked against.
            Task<string> loginPage = client.GetStringAsync("https://www.acesso.gov.pt/v2/loginForm?partID=SIRE&path=/recibos/portal/exportConsulta");
            
            // Reading Result blocks until the form page has arrived.
            string csrf = Library.ExtractValueFromModel(loginPage.Result, "_csrf.token");
            
            // Authenticate user
            Task<HttpResponseMessage> resp = client.PostAsync("https://www.acesso.gov.pt/v2/login?path=/recibos/portal/exportConsulta&partID=SIRE&authVersion=2&selectedAuthMethod=N", new StringContent("username=" + NifUser + "&password=" + HttpUtility.UrlEncode(PassUser) + "&_csrf=" + csrf, Encoding.UTF8, "application/x-www-form-urlencoded"));
            // Blocks until the login reply arrives; its body carries the hidden fields read below.
            resp.Wait();

            // parse to html
            Task<string> sr = resp.Result.Content.ReadAsStringAsync();
            // OptionEmptyCollection makes node queries return empty collections rather than null;
            // it does not cover SelectSingleNode, which returns null when nothing matches.
            HtmlDocument p = new HtmlDocument { OptionEmptyCollection = true, OptionAutoCloseOnEnd=true, OptionWriteEmptyNodes = true };
            p.LoadHtml(sr.Result);

            // query html api
            string ssoId = p.DocumentNode.SelectSingleNode("//input[@name='ssoID']/@value").GetAttributeValue("value", "");
            // Each field must be present in the login reply, because a missing input gives a null
            // node, and the GetAttributeValue call on it throws before the portal is contacted.
            string signParameters = p.DocumentNode.SelectSingleNode("//input[@name='signParameters']/@value").GetAttributeValue("value", "");
            string tv = p.DocumentNode.SelectSingleNode("//input[@name='tv']/@value").GetAttributeValue("value", "");
            string idType = p.DocumentNode.SelectSingleNode("//input[@name='idType']/@value").GetAttributeValue("value", "");
            string partId = p.DocumentNode.SelectSingleNode("//input[@name='partID']/@value").GetAttributeValue("value", "");
            string sign = p.DocumentNode.SelectSingleNode("//input[@name='sign']/@value").GetAttributeValue("value", "");
            string userName = p.DocumentNode.SelectSingleNode("//input[@name='userName']/@value").GetAttributeValue("value", "");
            string userId = p.DocumentNode.SelectSingleNode("//input[@name='userID']/@value").GetAttributeValue("value", "");
            string tc = p.DocumentNode.SelectSingleNode("//input[@name='tc']/@value").GetAttributeValue("value", "");
            string credentialId = p.DocumentNode.SelectSingleNode("//input[@name='credentialID']/@value").GetAttributeValue("value", "");
            string id = p.DocumentNode.SelectSingleNode("//input[@name='id']/@value").GetAttributeValue("value", "");
            string authMethod = p.DocumentNode.SelectSingleNode("//input[@name='authMethod']/@value").GetAttributeValue("value", "");
            string authQaaLevel = p.DocumentNode.SelectSingleNode("//input[@name='authQAALevel']/@value").GetAttributeValue("value", "");

            // The thirteen hidden fields go back under the same names they had in the login reply,
            // in a form-encoded body.
            var values = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ssoID", ssoId), new KeyValuePair<string, string>("signParameters", signParameters), new KeyValuePair<string, string>("tv", tv),
                new KeyValuePair<string, string>("idType", idType), new KeyValuePair<string, string>("partID", partId), new KeyValuePair<string, string>("sign", sign),
                new KeyValuePair<string, string>("userName", userName), new KeyValuePair<string, string>("userID", userId), new KeyValuePair<string, string>("tc", tc),
                new KeyValuePair<string, string>("credentialID", credentialId), new KeyValuePair<string, string>("id", id), new KeyValuePair<string, string>("authMethod", authMethod), new KeyValuePair<string, string>("authQAALevel", authQaaLevel)
            };
            var content = new FormUrlEncodedContent(values);
            // The response body is not read; the cookies this request sets go into the shared
            // container and are sent with the API call that follows.
            HttpResponseMessage postResponse = client.PostAsync("https://irs.portaldasfinancas.gov.pt/recibos/portal/consultar", content).Result;

            // api recibos verdes
            string apiurl = string.Format("https://irs.portaldasfinancas.gov.pt/recibos/api/obtemDocumentosV2?modoConsulta=Adquirente&nifAdquirente={0}&isAutoSearchOn=on&dataEmissaoInicio={1}&dataEmissaoFim={2}&tipoPesquisa=1", NifUser.Substring(0, 9), DataIni, DataFim);
            // Only the first nine characters of NifUser are used as the buyer number, so a
            // 12-character value is cut to its first 9, and one shorter than 9 throws before the
            // request is made. The task starts here, but a failed request only surfaces when its
            // Result is read inside the try block.
            Task<string> rverdes = client.GetStringAsync(apiurl);
            try
            {
                // Reading Result rethrows a failed request as an AggregateException, so network
                // errors and malformed JSON both reach the catch below.
                dynamic parsedJson = JObject.Parse(rverdes.Result);

                // totalDocs comes from the reply, and the list is only read when it is positive;
                // otherwise AVerde is left as it was.
                if (parsedJson.totalDocs > 0)
                {
                    Status = "Encontrados " + parsedJson.totalDocs + " Recibos Verdes.";
                    // NumVerdes takes the count the server reports, while the loop below adds one
                    // entry for each element that listaDocumentos actually holds.
                    NumVerdes = parsedJson.totalDocs;
                    JArray array = (JArray)parsedJson.listaDocumentos;
                    foreach (dynamic item in array)
                    {
                        // Every property is copied through a dynamic conversion from the JSON
                        // token, so a value that cannot convert to the property's type throws a
                        // binder exception, which the catch handles.
                        AVerdes recibo = new AVerdes
                        {
                            numeroUnico = item.numeroUnico,
                            numDocumento = item.numDocumento,
                            situacao = item.situacao,
                            userId = item.userId,
                            tipoDocumento = item.tipoDocumento,
                            tipoDocumentoCodigo = item.tipoDocumentoCodigo,
                            isNovoModelo = item.isNovoModelo,
                            dataEmissao = item.dataEmissao,
                            dataPrestacaoServico = item.dataPrestacaoServico,
                            numSerie = item.numSerie,
                            numSequencial = item.numSequencial,
                            cValidacaoSerie = item.cValidacaoSerie,
                            codAtcud = item.codAtcud,
                            nifPrestadorServicos = item.nifPrestadorServicos,
                            nomePrestador = item.nomePrestador,
                            nifAdquirente = item.nifAdquirente,
                            // valores
                            valorAdiantamento = item.valorAdiantamento,
                            valorLiquidado = item.valorLiquidado,
                            valorDedutivel = item.valorDedutivel,
                            valorAEntregar = item.valorAEntregar,

                            valorTributavelIRS = item.valorTributavelIRS,
                            valorTributavelDisponivelIRS = item.valorTributavelDisponivelIRS,
                            incidenciaIRS = item.incidenciaIRS,
                            retencaoIRS = item.retencaoIRS,
                            incIRSValue = item.incIRSValue,
                            retIRSValue = item.retIRSValue,
                            // verbas
                            linhas = item.linhas,
                            verbasImpSel = item.verbasImpSel,
                            vDisponivel = item.vDisponivel,
                            vImpSelDisponivel = item.vImpSelDisponivel,
                            valorDescontoComercial = item.valorDescontoComercial,
                            valorDescontoFinanceiro = item.valorDescontoFinanceiro,
                            valorBase = item.valorBase,
                            valorIVA = item.valorIVA,
                            valorIRS = item.valorIRS,
                            valorImpostoSelo = item.valorImpostoSelo,
                            valorTotalCImpostos = item.valorTotalCImpostos,
                            valorTotalRetFonte = item.valorTotalRetFonte,
                            valorTotalImpostos = item.valorTotalImpostos
                        };

                        // AVerde is appended to and never cleared in this method, so calling it
                        // twice adds the receipts a second time.
                        AVerde.Add(recibo);
                    }

                }
                else
                {
                    Status = "Não foram emitidos Recibos Verdes no período indicado.";
                }
            }
            catch (Exception)
            {
                // Any exception from the request, the JSON parse or the per-item mapping ends up
                // here and is passed on, so the run stops with the error instead of exporting an
                // empty or partial list of receipts.
                Status = "Erro na pesquisa de Recibos Verdes.";
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
