/*
 * Drives one full run against AT: it builds an HTTP client, authenticates and reads the user name
 * from the login response. It then has the shared EFatura collect header and lines, build and
 * export the data, and write the file. That one EFatura instance carries status, error message and
 * collected data between the steps. Success ends the process with exit code 0, while failures are
 * logged through EFatura and shown in a message box.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;

namespace eFaturaWPF
{
    class Controlador
    {
        public EFatura eFatura { get; set; }
        public Controlador()
        {
            eFatura = new EFatura();
        }

        public void Start()
        {
            try
            {
                //Cria cliente HTTP
                System.Net.Http.HttpClient AT = new System.Net.Http.HttpClient();

                try
                {
                    // If CriaLigacaoAT throws, the error is logged and shown, but the run goes on
                    // with the default HttpClient created just above.
                    AT = Library.CriaLigacaoAT();
                }
                catch (Exception e)
                {
                    eFatura.GeraErro(e, "Erro CriaLigacaoAT");
                    Library.MessageBoxWithOkMessageAndClose("Erro CriaLigacaoAT!!", e.Message + "\n" + e.InnerException?.Message);
                }


                //Autentica na AT
                HtmlAgilityPack.HtmlDocument PostatuserResult = eFatura.IsAutenticated(AT);

                string htmlPostatUsertext = PostatuserResult.ParsedText;

                // IsAutenticated reports failure through errorMessage rather than an exception, so
                // a non-empty message ends the run here without calling Exit.
                if (!string.IsNullOrEmpty(eFatura.errorMessage))
                {
                    return;
                }

                //Obtem User Name
                if (eFatura.NifUser.Length > 9)
                {
                    eFatura.UserName = PostatuserResult.DocumentNode.SelectSingleNode("//input[@name='superUserName']/@value").GetAttributeValue("value", "");
                }
                else
                {
                    eFatura.UserName = PostatuserResult.DocumentNode.SelectSingleNode("//input[@name='userName']/@value").GetAttributeValue("value", "");
                }

                eFatura.Status = "Autenticado.";

                //Cria Content para pedidos HTTP na AT a partir da resposta da Autenticação
                FormUrlEncodedContent APostUserContent = Library.CriaFormContent(PostatuserResult);

                //Obtem Cabeçalho Fatura
                try
                {
                    // A header failure is reported and stops the run, before any file is written
                    // with missing header data.
                    eFatura.FaturaHeaderColect(AT, APostUserContent);
                }
                catch (Exception e)
                {
                    eFatura.GeraErro(e, "Erro FaturaHeaderColect");
                    Library.MessageBoxWithOkMessageAndClose("Erro FaturaHeaderColect!!", e.Message + "\n" + e.InnerException?.Message);
                    return;
                }

                //Obtem Linhas da Fatura
                eFatura.FaturaLineColect(AT);

                //Cria AVerdes
                eFatura.AVerdes();

                //Exportar a partir da AVerdes para PMR
                eFatura.ExportaPMR();

                //Grava ficheiro
                eFatura.GravaFicheiro();

                //Status
                eFatura.Status = "Concluído.";

                Thread.Sleep(300);
                System.Environment.Exit(0);
            }
            catch (TaskCanceledException e)
            {
                eFatura.GeraErroCatch(e);
                Library.MessageBoxWithOkMessageAndClose("Erro TaskCanceledException!!", e.Message + "\n" + e.InnerException?.Message);
            }
            catch (AggregateException e)
            {
                eFatura.GeraErroCatch(e);
                Library.MessageBoxWithOkMessageAndClose("Erro AggregateException!!", e.Message + "\n" + e.InnerException?.Message);
            }
            catch (Exception e)
            {
                eFatura.GeraErroCatch(e);
                Library.MessageBoxWithOkMessageAndClose("Erro!!", e.Message + "\n" + e.InnerException?.Message);
            }

        }
    }
}
