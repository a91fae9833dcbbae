using System;
using System.Collections.Concurrent;
using System.IO;
using eFaturaWPF;
using Xunit;

// Faturas, Registos e AVerde sao estaticos e o programa escreve na pasta de trabalho: um teste de cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eFaturaWPF.Tests
{
    /// <summary>
    /// Base of the tests: empty static lists, a working folder of the test's own and an EFatura
    /// set up as the command line would.
    /// </summary>
    public abstract class EFaturaTeste : IDisposable
    {
        private readonly string pastaAnterior = Directory.GetCurrentDirectory();
        protected readonly string pasta = Path.Combine(Path.GetTempPath(), "eFaturaTeste-" + Guid.NewGuid().ToString("N"));
        internal readonly EFatura eFatura;

        protected EFaturaTeste()
        {
            EFatura.Faturas = new ConcurrentBag<Fatura>();
            EFatura.Registos = new ConcurrentBag<PMR>();
            EFatura.AVerde = new ConcurrentBag<AVerdes>();
            Directory.CreateDirectory(pasta);
            Directory.SetCurrentDirectory(pasta);
            // O construtor le a linha de comando, que no anfitriao dos testes nao e a do programa
            eFatura = new EFatura { NifUser = "501000001", PassUser = "Senha.Certa1", DataIni = "2026-01-01", DataFim = "2026-02-28" };
        }

        protected string Ficheiro(string extensao)
        {
            return Path.Combine(pasta, "501000001-20260101-20260228" + extensao);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(pastaAnterior);
            Directory.Delete(pasta, true);
        }
    }
}
