/*
 * Holds one record's data as a flat set of public auto-properties, with no logic, validation or
 * links between members. Reference-typed and nullable members start as null, while plain bool and
 * int members start as false and 0. Only on the nullable members can an unset value be told apart
 * from a real zero or false. Dates are kept as strings and amounts as float?, so no parsing or
 * rounding happens here.
 */
namespace eFaturaWPF
{
    /// <summary>
    /// Nothing here computes one property from another: totals, rates and their parts are
    /// independent setters, so keeping them consistent is up to whoever assigns them.
    /// </summary>
    public class AVerdes
    {
        /// <summary>
        /// Kept as a string, unlike numeroUnicoFatura further down, which is an int?; the two are
        /// separate properties and nothing converts between them.
        /// </summary>
        public string numeroUnico { get; set; }
        /// <summary>
        /// Non-nullable, so a freshly built instance reads 0 here rather than null.
        /// </summary>
        public int numDocumento { get; set; }
        public string situacao { get; set; }
        public int? userId { get; set; }
        public string tipoDocumento { get; set; }
        public string tipoDocumentoCodigo { get; set; }
        /// <summary>
        /// A bool? has three states, null when never set plus true and false, so a reader has to
        /// handle null, for example by testing == true.
        /// </summary>
        public bool? isNovoModelo { get; set; }
        /// <summary>
        /// Held as raw text with no format imposed, so comparing or sorting these strings orders
        /// them character by character, not by date.
        /// </summary>
        public string dataSituacao { get; set; }
        public string dataEmissao { get; set; }
        public string dataPrestacaoServico { get; set; }
        public string modoEntrega { get; set; }
        public string urlFaturasDoRecibo { get; set; }
        public string urlNotasCreditoDoRecibo { get; set; }
        public string urlEmissaoCopia { get; set; }
        public int? ducId { get; set; }
        public string motivoAnularDescr { get; set; }
        public bool? isRecibo { get; set; }
        public bool? isFatura { get; set; }
        public bool? isFaturaRecibo { get; set; }
        public string numSerie { get; set; }
        public int? numSequencial { get; set; }
        public string cValidacaoSerie { get; set; }
        public string codAtcud { get; set; }
        /// <summary>
        /// An int? holds at most 2,147,483,647 and keeps no leading zeros, so a value such as
        /// 012345678 is stored as 12345678.
        /// </summary>
        public int? nifPrestadorServicos { get; set; }
        public string nomePrestador { get; set; }
        public string atividadePrestador { get; set; }
        public string atividadePrestadorDescr { get; set; }
        public string moradaFiscalPrestador { get; set; }
        public string estabelecimentoComercial { get; set; }
        public string regimeIVA { get; set; }
        public string motivoIsencao { get; set; }
        public int? nifAdquirente { get; set; }
        public string nomeAdquirente { get; set; }
        public string moradaAdquirente { get; set; }
        public string nBeneficiarioAdquirente { get; set; }
        public string subsistemaSaudeAdquirente { get; set; }
        public string nifEstrangeiro { get; set; }
        public string paisNifEstrangeiro { get; set; }
        public int? nifRequerente { get; set; }
        public string nomeRequerente { get; set; }
        public string compromisso { get; set; }
        public string acordoQuadro { get; set; }
        public string moradasAdquirenteCliente { get; set; }
        public string moradasAdquirenteEntrega { get; set; }
        public string paisCliente { get; set; }
        public string paisEntrega { get; set; }
        public string dInicioEntrega { get; set; }
        public string estadoFeAp { get; set; }
        public string dataEstadoFeAp { get; set; }
        public string mensagensFeAp { get; set; }
        /// <summary>
        /// forFeAP here and isFeap further down are two independent bool properties; setting one
        /// leaves the other unchanged.
        /// </summary>
        public bool forFeAP { get; set; }
        public string dataEmissaoFatura { get; set; }
        public int? numFatura { get; set; }
        /// <summary>
        /// Amounts use float, which keeps about seven significant digits: 1234567.89f is stored as
        /// 1234567.875, and 0.1f is not exactly 0.1, so sums of these values can differ from
        /// decimal arithmetic in the last cents.
        /// </summary>
        public float? valorTotalFatura { get; set; }
        public int? numeroUnicoFatura { get; set; }
        public bool hasFaturaServicos { get; set; }
        public float? taxaDescontoFinanceiro { get; set; }
        public string modeloDescontoFinanceiroAntigo { get; set; }
        public int? linhasMapeadas { get; set; }
        public bool hasProdutos { get; set; }
        public bool hasServicos { get; set; }
        public string legendaMotivosIsencao { get; set; }
        /// <summary>
        /// Each of these is one float? value, not a collection, so it holds a single number.
        /// </summary>
        public float? taxasIvaDB { get; set; }
        public float? taxasIva { get; set; }
        public float? valorAdiantamento { get; set; }
        public float? valorLiquidado { get; set; }
        public float? valorDedutivel { get; set; }
        public float? valorAEntregar { get; set; }
        public float? valorTributavelIRS { get; set; }
        public float? valorTributavelDisponivelIRS { get; set; }
        public float? incidenciaIRS { get; set; }
        public float? retencaoIRS { get; set; }
        public float? incIRSValue { get; set; }
        public float? retIRSValue { get; set; }
        public int? linhas { get; set; }
        public float? verbasImpSel { get; set; }
        public float? impSeloRetFonte { get; set; }
        public float? vDisponivel { get; set; }
        public float? vImpSelDisponivel { get; set; }
        public bool estadoCultura { get; set; }
        public bool temContribuicao { get; set; }
        public bool temContribuicaoFundo { get; set; }
        public bool temContribuicaoSetor { get; set; }
        public bool temContribuicaoPrevidencial { get; set; }
        public bool indicadorEpac { get; set; }
        public bool indicadorPropriedadeIntelectual { get; set; }
        public bool indicadorEpacPropriedadeIntelectual { get; set; }
        public bool indicadorRpac { get; set; }
        public bool indicadorTransmitenteContabilidade { get; set; }
        public bool indicadorAdquirenteContabilidade { get; set; }
        public float? valorCalculoProdutos { get; set; }
        public float? valorCalculoServicos { get; set; }
        public float? valorConsiderarProdutos { get; set; }
        public float? valorConsiderarServicos { get; set; }
        public float? valorTotalConsiderar { get; set; }
        public float? taxaProdutos { get; set; }
        public float? taxaServicos { get; set; }
        public float? valorConsiderarContribuicaoFundo { get; set; }
        public float? valorContribuicaoFundo { get; set; }
        public float? taxaContribuicaoFundo { get; set; }
        public float? valorConsiderarContribuicaoPrevidencial { get; set; }
        public float? valorContribuicaoPrevidencial { get; set; }
        public float? taxaContribuicaoPrevidencial { get; set; }
        public float? valorConsiderarContribuicaoSetor { get; set; }
        public float? valorContribuicaoSetor { get; set; }
        public float? taxaContribuicaoSetor { get; set; }
        public float? valorTotalContribuicoes { get; set; }
        public float? valorTotalContribuicoesFundoPre { get; set; }
        public float? valorTrabalhadorIndependente { get; set; }
        public string dataVencimento { get; set; }
        public bool listaPagamento { get; set; }
        public float? totalMontantes { get; set; }
        public string cobradoATituloDescr { get; set; }
        public string cobradoATituloId { get; set; }
        public string dataTransmissao { get; set; }
        public float? valorDescontoComercial { get; set; }
        public float? valorDescontoFinanceiro { get; set; }
        public float? valorBase { get; set; }
        public float? valorIVA { get; set; }
        public float? valorIRS { get; set; }
        public float? valorImpostoSelo { get; set; }
        public float? valorTotalCImpostos { get; set; }
        public float? valorTotalRetFonte { get; set; }
        public float? valorTotalImpostos { get; set; }
        public float? importanciaRecebida { get; set; }
        public float? importanciaCreditada { get; set; }
        public float? ivaAdiantamentos { get; set; }
        public string listaDocsAdiantamentos { get; set; }
        public float? somaIvaAdiantamentos { get; set; }
        public string observacoes { get; set; }
        public string regimeIVADescr { get; set; }
        public float? valorRemanescente { get; set; }
        /// <summary>
        /// These three hold float? numbers, not text, so any display formatting has to be applied
        /// by whoever reads them.
        /// </summary>
        public float? importanciaRecebidaFormatted { get; set; }
        public float? valorIVAFormatted { get; set; }
        public float? valorIRSFormatted { get; set; }
        /// <summary>
        /// permitidoAnular and permitidoImprimir are plain flags with no effect inside this class;
        /// they read false until set.
        /// </summary>
        public bool permitidoAnular { get; set; }
        public bool permitidoImprimir { get; set; }
        public bool hasNifAdquirenteAndNotFinal { get; set; }
        public float? valorBaseCalculoProdutos { get; set; }
        public float? valorBaseCalculoServicos { get; set; }
        public float? vSetorRemanescente { get; set; }
        public bool estrangeiro { get; set; }
        public bool mostraSaude { get; set; }
        public string ssaudeOutros { get; set; }
        public bool respeitaPropIntelectual { get; set; }
        public bool aplicaEpacPropIntelectual { get; set; }
        public bool adquirenteContabilidade { get; set; }
        public bool isFeap { get; set; }
        /// <summary>
        /// The public parameterless constructor lets object initializers, and serializers that need
        /// one, create an instance before filling it; it sets nothing, so every member keeps its
        /// default.
        /// </summary>
        public AVerdes()
        {

        }
    }
}
