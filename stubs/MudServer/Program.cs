// Stand-in for the maker's manufacturing database (MUD) GraphQL API, which can't be had: serves the query
// field mfg(sn) at /graphql over the records in mud-data.json, to requests with the Basic credentials of appsettings.json.
using GraphQL;
using GraphQL.Types;
using MUD.Data.Models;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });

builder.Services.AddSingleton(new MudQuery(JsonSerializer.Deserialize<List<Mfg>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mud-data.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!));
var schema = Schema.For(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "mud-schema.graphql")),
    schemaBuilder => schemaBuilder.Types.Include<MudQuery>());
builder.Services.AddGraphQL(graphQL => graphQL.AddSchema(schema).AddSystemTextJson());

var app = builder.Build();

var credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(
    $"{app.Configuration["GraphQLUsername"]}:{app.Configuration["GraphQLPassword"]}"));
app.Use(async (context, next) =>
{
    if (context.Request.Headers.Authorization != credentials)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});
app.UseGraphQL("/graphql");
app.Run();

[GraphQLMetadata("Query")]
public class MudQuery(List<Mfg> records)
{
    public Mfg? Mfg(string sn) => records.FirstOrDefault(record => record.Sn == sn);
}
