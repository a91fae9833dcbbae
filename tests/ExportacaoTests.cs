using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace eFaturaWPF.Tests
{
    public class ExportacaoTests : EFaturaTeste
    {
        [Fact]
        public void ExportaPMR_ReciboComATCUDDeFaturaMarcaORegistoOsOutrosSaoRegistosProprios()
        {
            EFatura.Faturas.Add(new Fatura { idDocumento = "1", atcud = "AAA-1  ", valorTotal = -1230, ivaNorBase = -1000 });
            EFatura.AVerde.Add(new AVerdes { codAtcud = "AAA-1", valorIRS = -25f, tipoDocumento = "Recibo" });
            EFatura.AVerde.Add(new AVerdes { codAtcud = "BBB-2", tipoDocumento = "Recibo", situacao = "Emitido", valorTotalCImpostos = 12.5f, valorIVA = 0f, valorIRS = 3f, nifPrestadorServicos = 504000004, nifAdquirente = 501000001 });
            EFatura.AVerde.Add(new AVerdes { codAtcud = "CCC-3", tipoDocumento = "Fatura", situacao = "Anulado" });
            EFatura.AVerde.Add(new AVerdes { codAtcud = "DDD-4", tipoDocumento = "Fatura-Recibo" });

            eFatura.ExportaPMR();

            Assert.Equal(4, EFatura.Registos.Count);
            PMR fatura = EFatura.Registos.Single(r => r.idDocumento == "1");
            Assert.Equal(new[] { "25", "S", "1230", "1000" }, new[] { fatura.irsValor, fatura.irsAverde, fatura.valorTotal, fatura.ivaNorBase });
            PMR recibo = EFatura.Registos.Single(r => r.atcud == "BBB-2");
            Assert.Equal(new[] { "", "504000004", "501000001", "RC", "1250", "0", "R", "3", "S" },
                new[] { recibo.idDocumento, recibo.nifEmitente, recibo.nifAdquirente, recibo.tipoDocumento, recibo.valorTotal, recibo.valorTotalIva, recibo.estadoBeneficioEmitente, recibo.irsValor, recibo.irsAverde });
            Assert.Equal(new[] { "FT", "A" }, new[] { EFatura.Registos.Single(r => r.atcud == "CCC-3").tipoDocumento, EFatura.Registos.Single(r => r.atcud == "CCC-3").estadoBeneficioEmitente });
            Assert.Equal("FR", EFatura.Registos.Single(r => r.atcud == "DDD-4").tipoDocumento);
        }

        [Fact]
        public void GravaFicheiro_CSVPorDataETxtComAsContagens()
        {
            EFatura.Registos.Add(new PMR { idDocumento = "3", dataEmissaoDocumento = "2026-02-01" });
            EFatura.Registos.Add(new PMR { idDocumento = "1", dataEmissaoDocumento = "2026-01-05" });
            EFatura.Registos.Add(new PMR { idDocumento = "2", dataEmissaoDocumento = "2026-01-20", irsAverde = "S" });
            EFatura.Faturas.Add(new Fatura());
            EFatura.Faturas.Add(new Fatura());
            EFatura.AVerde.Add(new AVerdes());

            eFatura.GravaFicheiro();

            string[] csv = File.ReadAllLines(Ficheiro(".csv"), Encoding.GetEncoding(1252));
            Assert.Equal(4, csv.Length);
            Assert.StartsWith("idDocumento;nifEmitente;nomeEmitente;", csv[0]);
            Assert.EndsWith(";irsValor;irsAverde", csv[0]);
            Assert.Equal(new[] { "1", "2", "3" }, csv.Skip(1).Select(l => l.Split(';')[0]));
            Assert.Equal("2;;;;;;;;2026-01-20;" + string.Concat(Enumerable.Repeat(";", 33)) + "S", csv[2]);
            Assert.Equal("Importação Terminada. Foram importados 2 documentos, dos quais 1 são Recibos Verdes.",
                File.ReadAllText(Ficheiro(".txt"), Encoding.GetEncoding(1252)).TrimEnd());
        }
    }
}
