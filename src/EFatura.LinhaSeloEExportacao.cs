/*
 * Turns invoice data into flat PMR export records. TrataLinhaIS adds one stamp-duty line from a
 * JSON token into a Fatura's is* totals, using the given sign. ExportaPMR then makes one PMR per
 * Fatura in Faturas, appending to the shared Registos list. Next, it walks EFatura.AVerde: an
 * entry whose ATCUD matches a record fills in that record's IRS fields, and any other entry
 * becomes a new IRS-only record. ExportaPMR should therefore run after the Fatura totals are
 * complete, or the exported amounts will be partial.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
    
namespace eFaturaWPF
{
    partial class EFatura : NotificationProcess
    {
        public void TrataLinhaIS(Fatura fat, JToken td_is, int sinal)
        {
            // The token is read through dynamic, so each field is looked up by name at runtime.
            // The amount fields are then converted to string.
            dynamic linha = td_is;
            dynamic taxa = linha.taxaIva;
            string baseIva = linha.valorBaseTributavel;
            string valorIva = linha.valorIva;
            string valorTotal = linha.valorTotal;

            // A value that is missing, empty or not a whole number makes TryParse fail, so it
            // counts as 0. A text such as "10.50" therefore adds nothing.
            int intBase = int.TryParse(baseIva, out intBase) ? intBase : default(int);
            int intValor = int.TryParse(valorIva, out intValor) ? intValor : default(int);
            int intTotal = int.TryParse(valorTotal, out intTotal) ? intTotal : default(int);

            // When one of the three amounts is 0, it is derived from the other two. For example,
            // base 0, IVA 230 and total 1230 give a base of 1230 - 230 = 1000. That amount is then
            // multiplied by sinal, so passing -1 subtracts the line instead of adding it.
            fat.isBase += sinal * (intBase == 0 ? intTotal - intValor : intBase);
            fat.isValor += sinal * (intValor == 0 ? intTotal - intBase : intValor);
            fat.isTotal += sinal * (intTotal == 0 ? intBase + intValor : intTotal);

            // A zero rate leaves the existing isTaxa as it is. Across several lines, the last
            // non-zero rate seen wins.
            if (taxa != 0) { fat.isTaxa = taxa; }
        }

        /// <summary>
        /// Removing "-" from each formatted amount exports its magnitude only, so a negative
        /// accumulated total such as -1230 is written as "1230". irsValor starts at "0" and
        /// irsAverde at "" until the AVerde pass below fills them.
        /// </summary>
        public void ExportaPMR()
        {
            foreach (Fatura fat in Faturas)
            {
                var registo = new PMR()
                {
                    idDocumento = fat.idDocumento,
                    nifEmitente = fat.nifEmitente,
                    nomeEmitente = fat.nomeEmitente,
                    nifAdquirente = fat.nifAdquirente,
                    tipoDocumento = fat.tipoDocumento,
                    tipoDocumentoDesc = fat.tipoDocumentoDesc,
                    atcud = fat.atcud,
                    numerodocumento = fat.numerodocumento,
                    dataEmissaoDocumento = fat.dataEmissaoDocumento,
                    valorTotal = fat.valorTotal.ToString().Replace("-", ""),
                    valorTotalIva = fat.valorTotalIva.ToString().Replace("-", ""),
                    estadoBeneficioEmitente = fat.estadoBeneficioEmitente,
                    actividadeProf = fat.actividadeProf,
                    actividadeEmitente = fat.actividadeEmitente,
                    ivaNorBase = fat.ivaNorBase.ToString().Replace("-", ""),
                    ivaNorValor = fat.ivaNorValor.ToString().Replace("-", ""),
                    ivaNorTotal = fat.ivaNorTotal.ToString().Replace("-", ""),
                    ivaNorTaxa = fat.ivaNorTaxa.ToString().Replace("-", ""),
                    ivaIntBase = fat.ivaIntBase.ToString().Replace("-", ""),
                    ivaIntValor = fat.ivaIntValor.ToString().Replace("-", ""),
                    ivaIntTotal = fat.ivaIntTotal.ToString().Replace("-", ""),
                    ivaIntTaxa = fat.ivaIntTaxa.ToString().Replace("-", ""),
                    ivaRedBase = fat.ivaRedBase.ToString().Replace("-", ""),
                    ivaRedValor = fat.ivaRedValor.ToString().Replace("-", ""),
                    ivaRedTotal = fat.ivaRedTotal.ToString().Replace("-", ""),
                    ivaRedTaxa = fat.ivaRedTaxa.ToString().Replace("-", ""),
                    ivaIseBase = fat.ivaIseBase.ToString().Replace("-", ""),
                    ivaIseValor = fat.ivaIseValor.ToString().Replace("-", ""),
                    ivaIseTotal = fat.ivaIseTotal.ToString().Replace("-", ""),
                    ivaIseTaxa = fat.ivaIseTaxa.ToString().Replace("-", ""),
                    motivoIse = fat.motivoIse,
                    ivaIseTotal2 = fat.ivaIseTotal2.ToString().Replace("-", ""),
                    motivoIse2 = fat.motivoIse2,
                    ivaIseTotal3 = fat.ivaIseTotal3.ToString().Replace("-", ""),
                    motivoIse3 = fat.motivoIse3,
                    ivaIseTotal4 = fat.ivaIseTotal4.ToString().Replace("-", ""),
                    motivoIse4 = fat.motivoIse4,
                    isBase = fat.isBase.ToString().Replace("-", ""),
                    isValor = fat.isValor.ToString().Replace("-", ""),
                    isTotal = fat.isTotal.ToString().Replace("-", ""),
                    isTaxa = fat.isTaxa.ToString().Replace("-", ""),
                    irsValor = "0",
                    irsAverde = ""
                };
                EFatura.Registos.Add(registo);
            }
                

            Status = "A completar documentos com valores de IRS.";

            foreach (AVerdes item in EFatura.AVerde)
            {
                // The search covers every record in Registos at this moment, including records
                // added by earlier iterations of this loop. A second AVerde entry with the same
                // ATCUD therefore overwrites the IRS value of the first. Trailing spaces are
                // trimmed only from the stored ATCUD, not from codAtcud.
                PMR retorno = Registos.FirstOrDefault(i => i.atcud.TrimEnd(' ') == item.codAtcud);
                if (retorno != null)
                {
                    retorno.irsValor = item.valorIRS.ToString().Replace("-", "");
                    // "S" marks a record whose IRS amount came from an AVerde entry.
                    retorno.irsAverde = "S";
                }
                else
                {
                    PMR novo;
                    // Only "Recibo" and "Fatura" map to "RC" and "FT". Any other document type,
                    // including null, falls through to "FR".
                    string abrv = item.tipoDocumento == "Recibo" ? "RC" : item.tipoDocumento == "Fatura" ? "FT" : "FR";
                    // A record created only from AVerde data has no IVA breakdown, so every IVA
                    // and stamp-duty field is set to "0" and every exemption reason to "".
                    novo = new PMR()
                    {
                        idDocumento = "",
                        nifEmitente = item.nifPrestadorServicos.ToString(),
                        nomeEmitente = item.nomePrestador,
                        nifAdquirente = item.nifAdquirente.ToString(),
                        tipoDocumento = abrv,
                        tipoDocumentoDesc = item.tipoDocumento,
                        atcud = item.codAtcud,
                        numerodocumento = item.numeroUnico,
                        dataEmissaoDocumento = item.dataEmissao,
                        valorTotal = (item.valorTotalCImpostos * 100).ToString().Replace("-", ""),
                        valorTotalIva = (item.valorIVA * 100).ToString().Replace("-", ""),
                        estadoBeneficioEmitente = item.situacao == "Emitido" ? "R" : "A",
                        actividadeProf = item.atividadePrestador,
                        actividadeEmitente = "",
                        ivaNorBase = "0",
                        ivaNorValor = "0",
                        ivaNorTotal = "0",
                        ivaNorTaxa = "0",
                        ivaIntBase = "0",
                        ivaIntValor = "0",
                        ivaIntTotal = "0",
                        ivaIntTaxa = "0",
                        ivaRedBase = "0",
                        ivaRedValor = "0",
                        ivaRedTotal = "0",
                        ivaRedTaxa = "0",
                        ivaIseBase = "0",
                        ivaIseValor = "0",
                        ivaIseTotal = "0",
                        ivaIseTaxa = "0",
                        motivoIse = "",
                        ivaIseTotal2 = "0",
                        motivoIse2 = "",
                        ivaIseTotal3 = "0",
                        motivoIse3 = "",
                        ivaIseTotal4 = "0",
                        motivoIse4 = "",
                        isBase = "0",
                        isValor = "0",
                        isTotal = "0",
                        isTaxa = "0",
                        irsValor = item.valorIRS.ToString().Replace("-", ""),
                        irsAverde = "S"
                    };

                    EFatura.Registos.Add(novo);
                }
            }
        }
    }
}
