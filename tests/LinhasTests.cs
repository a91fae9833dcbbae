using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace eFaturaWPF.Tests
{
    public class LinhasTests : EFaturaTeste
    {
        private readonly Fatura fat = new Fatura { idDocumento = "77 ", numerodocumento = "FT 1/77 ", dataEmissaoDocumento = "2026-01-15" };

        private void IVA(string linha, int sinal = 1)
        {
            eFatura.TrataLinhaIVA(fat, JToken.Parse(linha), sinal);
        }

        [Fact]
        public void TrataLinhaIVA_SomaCadaBandaEDerivaOValorEmFalta()
        {
            IVA("{ taxa: 'NOR', taxaIva: 2300, valorBaseTributavel: 1000, valorIva: 230, valorTotal: 1230 }");
            // Sem codigo de taxa, a banda vem da taxa; a base em falta vem do total menos o IVA
            IVA("{ taxaIva: 1300, valorIva: 130, valorTotal: 1130 }");
            IVA("{ taxa: 'RED', taxaIva: 600, valorBaseTributavel: 500, valorTotal: 530 }");
            IVA("{ taxa: 'RED', taxaIva: '500', valorBaseTributavel: '200', valorIva: '10' }");
            // Linha a debito subtrai
            IVA("{ taxa: 'NOR', taxaIva: 2300, valorBaseTributavel: 100, valorIva: 23, valorTotal: 123 }", -1);

            Assert.Equal(new[] { 900, 207, 1107, 2300 }, new[] { fat.ivaNorBase, fat.ivaNorValor, fat.ivaNorTotal, fat.ivaNorTaxa });
            Assert.Equal(new[] { 1000, 130, 1130, 1300 }, new[] { fat.ivaIntBase, fat.ivaIntValor, fat.ivaIntTotal, fat.ivaIntTaxa });
            Assert.Equal(new[] { 700, 40, 740, 500 }, new[] { fat.ivaRedBase, fat.ivaRedValor, fat.ivaRedTotal, fat.ivaRedTaxa });
        }

        [Fact]
        public void TrataLinhaIVA_MotivosDeIsencaoOcupamQuatroPosicoes()
        {
            IVA("{ taxa: 'ISE', taxaIva: 0, valorBaseTributavel: 100, valorTotal: 100, motivoIsencao: 'M01' }");
            IVA("{ taxa: 'ISE', taxaIva: 0, valorBaseTributavel: 200, motivoIsencao: 'M02' }");
            IVA("{ taxa: 'OUT', taxaIva: 0, valorTotal: 300, motivoIsencao: 'M03' }");
            IVA("{ taxa: 'NS', taxaIva: 0, valorTotal: 400, motivoIsencao: 'M04' }");
            IVA("{ taxaIva: 0, valorTotal: 500, motivoIsencao: 'M05' }");
            IVA("{ taxa: 'ISE', taxaIva: 0, valorTotal: 50, motivoIsencao: 'M01' }", -1);

            Assert.Equal(new[] { 50, 0, 50, 0 }, new[] { fat.ivaIseBase, fat.ivaIseValor, fat.ivaIseTotal, fat.ivaIseTaxa });
            Assert.Equal(new object[] { "M01", 200, "M02", 300, "M03", 900, "M05" },
                new object[] { fat.motivoIse, fat.ivaIseTotal2, fat.motivoIse2, fat.ivaIseTotal3, fat.motivoIse3, fat.ivaIseTotal4, fat.motivoIse4 });
        }

        [Fact]
        public void TrataLinhaIVA_TaxaDesconhecidaVaiParaOLog()
        {
            IVA("{ taxa: 'XYZ', taxaIva: 1800, valorBaseTributavel: 100, valorIva: 18, valorTotal: 118 }");

            string log = File.ReadAllText(Ficheiro(".log"), Encoding.GetEncoding(1252));
            Assert.Contains("O documento com o Id 77 e número FT 1/77 de 2026-01-15", log);
            Assert.Contains("XYZ", log);
            Assert.Equal(0, fat.ivaNorTotal + fat.ivaIntTotal + fat.ivaRedTotal + fat.ivaIseTotal);
        }

        [Fact]
        public void TrataLinhaIS_DerivaValoresEMantemATaxaQuandoZero()
        {
            eFatura.TrataLinhaIS(fat, JToken.Parse("{ taxaIva: 400, valorIva: 40, valorTotal: 1040 }"), 1);
            eFatura.TrataLinhaIS(fat, JToken.Parse("{ taxaIva: 0, valorBaseTributavel: '100', valorTotal: '100' }"), -1);

            Assert.Equal(new[] { 900, 40, 940, 400 }, new[] { fat.isBase, fat.isValor, fat.isTotal, fat.isTaxa });
        }
    }
}
