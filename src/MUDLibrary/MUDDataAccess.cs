/*
 * Looks up one manufacturing record by serial number through a GraphQL endpoint and flattens it
 * into a MUDSerialEntryModel. Each instance builds one client from the GraphQLUrl setting and
 * sends its requests with Basic credentials attached. The query aliases its field with the enum
 * name Single, so the result deserializes into GraphQLQueryResponse.Single. The private helpers
 * build SQL text for serial, OS and article lookups, doubling single quotes inside values, and
 * read a named connection string from configuration.
 */
using MUD.Data.Models;
using MUDLibrary.GraphQL;
using System;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using GraphQL.Client.Http;
using GraphQL.Client.Abstractions;
using GraphQL.Client.Serializer.Newtonsoft;

namespace MUDLibrary
{
    public class MUDDataAccess
    {
        /// <summary>
        /// With NullValueHandling.Ignore, null members are left out when the serializer writes
        /// JSON.
        /// </summary>
        private IGraphQLClient _graphQLClient = new GraphQLHttpClient(
            ConfigurationManager.AppSettings["GraphQLUrl"],
            new NewtonsoftJsonSerializer(new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore
            })
        );
        public async Task<MUDSerialEntryModel> LookupSerial(string serialNumber, string connectionString)
        {
            var request = new GraphQLHttpRequestWithHeadersSupport
            {
                Query = string.Format(@"
                    query ($sn: String!) {{
                      {0}: mfg(sn: $sn) {{
                        sn
                        orderkey
                        location
                        date

                        cmatId
                        cmat {{
                          description
                        }}

                        article
                        ipcLogStep {{
                          cmatCpuConfiguration {{
                            details {{
                              detailId
                            }}
                          }}
                          cmatOsConfiguration {{
                            details {{
                              detailId
                              detail {{
                                description
                                baseId
                                base {{
                                  description
                                }}
                              }}
                            }}
                          }}
                        }}
                      }}
                    }}
                ", ResponseType.Single),
                Variables = new
                {
                    sn = serialNumber
                }
            };

            var response = await _graphQLClient.SendQueryAsync<GraphQLQueryResponse<Mfg>>(request);
            
            // When no record matches the serial, the method returns null rather than an empty
            // model.
            if (response.Data.Single == null)
            {
                return null;
            }
            else
            {
                var mfg = response.Data.Single;
                    
                // Only the first CPU and OS detail is used, and any missing link in the chain
                // leaves that value null.
                var cpuDetail = mfg.IpcLogStep?.CmatCpuConfiguration?.Details?.FirstOrDefault();
                var osDetail = mfg.IpcLogStep?.CmatOsConfiguration?.Details?.FirstOrDefault();
                    

                // OS_Description prefers the base description and falls back to the detail's own:
                // with a null base and a detail description "X", it becomes "X".
                return new MUDSerialEntryModel
                {
                    SN = mfg.Sn,
                    Orderkey = mfg.Orderkey,
                    Location = mfg.Location,
                    date = mfg.Date,
                    CMAT = mfg.CmatId,
                    CMAT_CPU = cpuDetail?.DetailId,
                    Article_Description = mfg.Cmat?.Description,
                    Article = mfg.Article,
                    CMAT_OS = osDetail?.DetailId,
                    OS_Description = osDetail?.Detail?.Base?.Description ?? osDetail?.Detail?.Description
                };
            }
        }

        private string GenerateSerialNumberQuery(string serialNumber)
        {
            StringBuilder query = new StringBuilder();
            query.Append("SELECT" +
                "[SN] " +
                ",[article] " +
                ",[orderkey] " +
                ",[CMAT] " +
                ",[CMAT_CPU] " +
                ",[CMAT_OS] " +
                ",[location] " +
                ",[date] "
                );
            // Single quotes are doubled, so "A'1" becomes "A''1", and a null serial yields the
            // empty literal ''.
            query.Append(" FROM mfg WHERE SN = '" + serialNumber?.Replace("'", "''") + "' ");

            return query.ToString();
        }

        private string GenerateOsTypeQuery(string osCode)
        {
            // The OS code gets the same quote doubling, and null again gives an empty literal.
            string query = ("SELECT description FROM cmat_os WHERE cmat_id = '" + osCode?.Replace("'", "''") + "'");
            return query;
        }

        private string GenerateIpcTypeQuery(string cmat)
        {
            string query = ("SELECT description FROM article_names WHERE article_number = '" + cmat?.Replace("'", "''") + "'");
            return query;
        }

        private static string LoadConnectionString(string id)
        {
            // Reads the named entry from the connectionStrings section of the configuration file.
            return ConfigurationManager.ConnectionStrings[id].ConnectionString;
        }
    }
}
