using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace eFaturaWPF
{
    /// <summary>
    /// Helpers shared by Controlador and EFatura: the portal connection, the sign-in pages, the CSV
    /// file and the message boxes.
    /// </summary>
    static class Library
    {
        // Cria cliente HTTP com cookies, para que a sessao da autenticacao siga nos pedidos seguintes
        public static HttpClient CriaLigacaoAT()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), UseCookies = true, UseDefaultCredentials = false };
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            return new HttpClient(handler);
        }

        // Le um valor do objeto "model" das paginas de autenticacao, ex: "_csrf.token"
        public static string ExtractValueFromModel(string page, string path)
        {
            Match model = Regex.Match(page ?? "", @"\bmodel\s*=\s*\{");
            if (!model.Success)
            {
                return "";
            }
            // stringOrNull('valor') passa a 'valor', para ler o objeto como JSON
            string texto = Regex.Replace(page.Substring(model.Index + model.Length - 1),
                @"stringOrNull\(\s*('(?:[^'\\]|\\.)*'|""(?:[^""\\]|\\.)*""|null)\s*\)", "$1");
            JObject valores = JObject.Load(new JsonTextReader(new StringReader(texto)));
            return (string)valores.SelectToken(path) ?? "";
        }

        // Cria o conteudo do formulario com todos os inputs com nome da pagina
        public static FormUrlEncodedContent CriaFormContent(HtmlDocument doc)
        {
            return new FormUrlEncodedContent(doc.DocumentNode.Descendants("input")
                .Where(i => i.GetAttributeValue("name", "") != "")
                .Select(i => new KeyValuePair<string, string>(i.GetAttributeValue("name", ""), i.GetAttributeValue("value", ""))));
        }

        // Grava os registos em CSV separado por ";", com uma linha de cabecalho com os nomes das propriedades
        public static void CreateCSV<T>(IEnumerable<T> records, string path)
        {
            PropertyInfo[] campos = typeof(T).GetProperties();
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.GetEncoding(1252), 1024))
            {
                writer.WriteLine(string.Join(";", campos.Select(c => c.Name)));
                foreach (T registo in records)
                {
                    writer.WriteLine(string.Join(";", campos.Select(c => c.GetValue(registo))));
                }
            }
        }

        // Mostra mensagem e espera pelo OK
        public static void MessageBoxWithOkMessage(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK);
        }

        // Mostra mensagem que se fecha sozinha ao fim de alguns segundos se ninguem carregar em OK
        public static void MessageBoxWithOkMessageAndClose(string title, string message)
        {
            using (new Timer(s => SendMessage(FindWindow("#32770", title), WM_CLOSE, IntPtr.Zero, IntPtr.Zero), null, 5000, Timeout.Infinite))
            {
                MessageBoxWithOkMessage(title, message);
            }
        }

        private const int WM_CLOSE = 0x0010;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
