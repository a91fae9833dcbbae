using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace eFaturaWPF
{
    partial class EFatura : NotificationProcess
    {
        /// <summary>
        /// Sorts one VAT line into the reduced, intermediate, normal or exempt totals on fat, or
        /// logs it if no bucket matches. Every amount added is multiplied by sinal, so a negative
        /// sinal subtracts the line instead of adding it.
        /// </summary>
        public void TrataLinhaIVA(Fatura fat, JToken td_iva, int sinal)
        {
            dynamic linhaIva = td_iva;
            dynamic TaxaTipoIva, TaxaIva;
            string MotivoIsencao;
            int valorBase = 0, valorTotal = 0, valorIva = 0;
            TaxaTipoIva = linhaIva.taxa;
            TaxaIva = linhaIva.taxaIva;
            // A missing or non-integer field becomes 0. The branches below rebuild a zero amount
            // from the other two: with base 0, valorIva 2300 and valorTotal 12300, the base added
            // is 12300 - 2300 = 10000.
            valorBase = int.TryParse((string)linhaIva.valorBaseTributavel, out valorBase) ? valorBase : 0;
            valorIva = int.TryParse((string)linhaIva.valorIva, out valorIva) ? valorIva : 0;
            valorTotal = int.TryParse((string)linhaIva.valorTotal, out valorTotal) ? valorTotal : 0;

            // A line matches a bucket by its type code or by one of its listed rate strings. The
            // first bucket that matches wins, checked in the order reduced, intermediate, normal,
            // exempt.
            if ((TaxaTipoIva == "RED") | (TaxaIva == "600") | (TaxaIva == "500") | (TaxaIva == "400"))
            {
                fat.ivaRedBase += sinal * (valorBase == 0 ? valorTotal - valorIva : valorBase);
                fat.ivaRedValor += sinal * (valorIva == 0 ? valorTotal - valorBase : valorIva);
                fat.ivaRedTotal += sinal * (valorTotal == 0 ? valorBase + valorIva : valorTotal);
                // The stored rate is overwritten on every matching line, so it holds the rate of
                // the last line added to this bucket.
                fat.ivaRedTaxa = (int)TaxaIva;
            }
            else
            {
                if ((TaxaTipoIva == "INT") | (TaxaIva == "1300") | (TaxaIva == "1200") | (TaxaIva == "900"))
                {
                    fat.ivaIntBase += sinal * (valorBase == 0 ? valorTotal - valorIva : valorBase);
                    fat.ivaIntValor += sinal * (valorIva == 0 ? valorTotal - valorBase : valorIva);
                    fat.ivaIntTotal += sinal * (valorTotal == 0 ? valorBase + valorIva : valorTotal);
                    fat.ivaIntTaxa = (int)TaxaIva;
                }
                else
                {
                    if ((TaxaTipoIva == "NOR") | (TaxaIva == "2300") | (TaxaIva == "2200") | (TaxaIva == "1600"))
                    {
                        fat.ivaNorBase += sinal * (valorBase == 0 ? valorTotal - valorIva : valorBase);
                        fat.ivaNorValor += sinal * (valorIva == 0 ? valorTotal - valorBase : valorIva);
                        fat.ivaNorTotal += sinal * (valorTotal == 0 ? valorBase + valorIva : valorTotal);
                        fat.ivaNorTaxa = (int)TaxaIva;
                    }
                    else
                    {
                        // A line with no type code falls into the exempt bucket.
                        if ((TaxaTipoIva == "ISE") | (TaxaTipoIva == "NS") | (TaxaTipoIva == "OUT") | (TaxaTipoIva == null))
                        {
                            MotivoIsencao = linhaIva.motivoIsencao;
                            // Up to four exemption reasons are tracked. An empty slot is taken by
                            // the first new reason, and a reason that is already stored reuses its
                            // slot.
                            if (string.IsNullOrEmpty(fat.motivoIse) | (fat.motivoIse == MotivoIsencao))
                            {
                                // No VAT is taken off here: a zero base falls back to the whole
                                // total, and a zero total falls back to the base.
                                fat.ivaIseBase += sinal * (valorBase == 0 ? valorTotal : valorBase);
                                fat.ivaIseValor += sinal * valorIva;
                                fat.ivaIseTotal += sinal * (valorTotal == 0 ? valorBase : valorTotal);
                                fat.ivaIseTaxa = 0;
                                fat.motivoIse = MotivoIsencao;
                            }
                            else
                            { 
                                // The second and third slots accumulate only the total, not the
                                // base or the VAT value.
                                if (string.IsNullOrEmpty(fat.motivoIse2) | (fat.motivoIse2 == MotivoIsencao))
                                {
                                    fat.ivaIseTotal2 += sinal * (valorTotal == 0 ? valorBase : valorTotal);
                                    fat.motivoIse2 = MotivoIsencao;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(fat.motivoIse3) | (fat.motivoIse3 == MotivoIsencao))
                                    {
                                        fat.ivaIseTotal3 += sinal * (valorTotal == 0 ? valorBase : valorTotal);
                                        fat.motivoIse3 = MotivoIsencao;
                                    }
                                    else
                                    {
                                        // Every reason beyond the third is summed into this slot,
                                        // and motivoIse4 keeps only the most recent of those
                                        // reasons.
                                        fat.ivaIseTotal4 += sinal * (valorTotal == 0 ? valorBase : valorTotal);
                                        fat.motivoIse4 = MotivoIsencao;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Appends to a Windows-1252 log named from the first 9 characters of
                            // NifUser plus both dates with hyphens removed. Substring throws if
                            // NifUser is shorter than 9 characters.
                            using (StreamWriter printer = new StreamWriter(NifUser.Substring(0, 9) + "-" + DataIni.Replace("-", "") + "-" + DataFim.Replace("-", "") + ".log", true, Encoding.GetEncoding(1252), 1024))
                            {
                                // The raw token is written as JSON text. A line logged here adds
                                // nothing to any total on fat.
                                printer.WriteLine("O documento com o Id {0} e número {1} de {2}, tem uma linha com os seguinte dados de taxa: \n{3}. \nPor favor verifique o documento. \n", fat.idDocumento.Trim(), fat.numerodocumento.Trim(), fat.dataEmissaoDocumento, td_iva);
                                printer.Close();
                            }
                        }
                    }
                }
            }
        }
    }
}
