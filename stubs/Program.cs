// Stand-in for the tax portal, for the tests and a try by hand: it serves the sign-in
// (www.acesso.gov.pt), e-Fatura (faturas.portaldasfinancas.gov.pt) and the green receipts
// (irs.portaldasfinancas.gov.pt) over HTTPS on 127.0.0.1:443, from the data in portal.json.
// start.sh makes its certificate and points the three names at this machine.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443,
    l => l.UseHttps(X509Certificate2.CreateFromPemFile("certs/portal.crt", "certs/portal.key"))));
var app = builder.Build();

var dados = JsonNode.Parse(File.ReadAllText("portal.json"));
var utilizadores = dados["utilizadores"].AsArray();
var faturas = dados["faturas"].AsArray();
var recibos = dados["recibos"].AsArray();
var sessoes = new ConcurrentDictionary<string, Sessao>();
// Bilhetes de uso único que a autenticação entrega e o portal troca por uma sessão do contribuinte
var bilhetes = new ConcurrentDictionary<string, string>();

string Aleatorio() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));

Sessao SessaoDe(HttpContext c)
{
    if (c.Request.Cookies.TryGetValue("SESSAO", out var id) && sessoes.TryGetValue(id, out var sessao))
    {
        return sessao;
    }
    id = Aleatorio();
    c.Response.Cookies.Append("SESSAO", id);
    return sessoes[id] = new Sessao();
}

// Página de autenticação: o estado vai no objeto model, com um token novo ligado à sessão
IResult PaginaLogin(HttpContext c, string erro)
{
    var sessao = SessaoDe(c);
    sessao.Csrf = Aleatorio();
    string fieldError = erro == null ? "null" : "{ errorMsg: stringOrNull('" + erro + "') }";
    return Results.Content("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><script>\nfunction stringOrNull(s) { return s; }\n"
        + "var model = { _csrf: { token: \"" + sessao.Csrf + "\", parameterName: \"_csrf\" }, fieldError: " + fieldError + " };\n"
        + "</script></head><body><form method=\"post\"><input name=\"username\"><input name=\"password\" type=\"password\"></form></body></html>",
        "text/html; charset=utf-8");
}

async Task<IResult> Autentica(HttpContext c)
{
    var form = await c.Request.ReadFormAsync();
    var utilizador = utilizadores.FirstOrDefault(u => (string)u["username"] == form["username"]);
    if (form["_csrf"] != SessaoDe(c).Csrf || utilizador == null || (string)utilizador["password"] != form["password"])
    {
        return PaginaLogin(c, "Contribuinte ou senha incorretos.");
    }
    string username = (string)utilizador["username"], nif = username.Split('/')[0], bilhete = Aleatorio();
    bilhetes[bilhete] = nif;
    var campos = new Dictionary<string, string>
    {
        ["ssoID"] = Aleatorio(), ["signParameters"] = "userName,userID,tc", ["tv"] = "2", ["idType"] = "NIF",
        ["partID"] = c.Request.Query["partID"], ["sign"] = bilhete, ["userName"] = (string)utilizador["nome"], ["userID"] = username,
        ["tc"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString(), ["credentialID"] = Aleatorio(), ["id"] = nif,
        ["authMethod"] = "N", ["authQAALevel"] = "1"
    };
    if (username != nif)
    {
        campos["superUserName"] = (string)utilizadores.First(u => (string)u["username"] == nif)["nome"];
    }
    return Results.Content("<!DOCTYPE html><html><body onload=\"document.forms[0].submit()\"><form method=\"post\">"
        + string.Concat(campos.Select(p => "<input type=\"hidden\" name=\"" + p.Key + "\" value=\"" + p.Value + "\"/>"))
        + "</form></body></html>", "text/html; charset=utf-8");
}

// Troca o bilhete da autenticação por uma sessão do portal para esse contribuinte
async Task<IResult> AbreSessao(HttpContext c)
{
    var form = await c.Request.ReadFormAsync();
    if (!bilhetes.TryRemove(form["sign"].ToString(), out var nif))
    {
        return Results.StatusCode(403);
    }
    SessaoDe(c).Nif = nif;
    return Results.Content("<html><body>Sessão iniciada.</body></html>", "text/html; charset=utf-8");
}

string Contribuinte(HttpContext c) => SessaoDe(c).Nif;

bool NoPeriodo(JsonNode data, string inicio, string fim) =>
    string.CompareOrdinal((string)data, inicio) >= 0 && string.CompareOrdinal((string)data, fim) <= 0;

app.MapGet("/jsp/loginRedirectForm.jsp", (HttpContext c) => PaginaLogin(c, null));
app.MapGet("/v2/loginForm", (HttpContext c) => PaginaLogin(c, null));
app.MapPost("/jsp/submissaoFormularioLogin", (Delegate)Autentica);
app.MapPost("/v2/login", (Delegate)Autentica);
app.MapPost("/painelAdquirente.action", (Delegate)AbreSessao);
app.MapPost("/recibos/portal/consultar", (Delegate)AbreSessao);

app.MapGet("/json/obterDocumentosAdquirente.action", (HttpContext c) =>
{
    string nif = Contribuinte(c);
    if (nif == null)
    {
        return Results.StatusCode(401);
    }
    var linhas = faturas.Where(f => f["nifAdquirente"].ToString() == nif
        && NoPeriodo(f["dataEmissaoDocumento"], c.Request.Query["dataInicioFilter"], c.Request.Query["dataFimFilter"])).ToList();
    // O portal não pagina: devolve no máximo 300 linhas, mas conta todas
    return Results.Json(new { totalElementos = linhas.Count, linhas = linhas.Take(300) });
});

app.MapGet("/detalheDocumentoAdquirente.action", (HttpContext c) =>
{
    string nif = Contribuinte(c), id = c.Request.Query["idDocumento"];
    if (nif == null || !faturas.Any(f => f["idDocumento"].ToString() == id && f["nifAdquirente"].ToString() == nif))
    {
        return Results.StatusCode(nif == null ? 401 : 404);
    }
    return Results.Content("<html><head><script>\nvar dadosLinhasDocumento = " + dados["linhasDocumento"][id].ToJsonString()
        + ";\n</script></head><body></body></html>", "text/html; charset=utf-8");
});

app.MapGet("/recibos/api/obtemDocumentosV2", (HttpContext c) =>
{
    string nif = Contribuinte(c), pedido = c.Request.Query["nifAdquirente"];
    if (nif == null)
    {
        return Results.StatusCode(401);
    }
    var lista = recibos.Where(r => pedido == nif && r["nifAdquirente"].ToString() == nif
        && NoPeriodo(r["dataEmissao"], c.Request.Query["dataEmissaoInicio"], c.Request.Query["dataEmissaoFim"])).ToList();
    return Results.Json(new { totalDocs = lista.Count, listaDocumentos = lista });
});

app.Run();

class Sessao
{
    public string Csrf;
    public string Nif;
}
