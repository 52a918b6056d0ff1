/*
 * Generic read endpoint. GetBatchAsync fetches full models for a set of keys in one GET, and
 * GetIdsAsync lists the UpdateModel entries found at the bare path.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using ElneTia.Client.Interfaces;
using ElneTia.Model;

namespace ElneTia.Client.Api
{
    public class GetEndpoint<TKey, TModel> : Endpoint
    {
        public string KeyParamName { get; set; } = "ids";

        public string AdditionalParams
        {
            get;
            set;
        }

        public GetEndpoint(IHttpClient client, string path) : base(client, path) { }

        public virtual async Task<TModel[]> GetBatchAsync(TKey[] ids, CancellationToken cancellationToken = default)
        {
            // Null or empty ids return an empty array, and no request is sent.
            if (ids?.Any() != true)
            {
                return new TModel[] { };
            }

            var addtl = AdditionalParams;
            if (!string.IsNullOrWhiteSpace(addtl))
            {
                // Prefixes the separator so the extra parameters join the query, e.g.
                // "stripHtml=true" becomes "&stripHtml=true".
                addtl = addtl.Insert(0, "&");
            }

            // Keys are joined with commas, so ids 3 and 5 on "v1/plans" with the default key name
            // give "v1/plans?ids=3,5".
            return await Client
                .GetAsync<TModel[]>($"{Path}?{KeyParamName}=" + string.Join(",", ids) + addtl, cancellationToken)
                .ConfigureAwait(false);
        }

        public virtual async Task<UpdateModel[]> GetIdsAsync(CancellationToken cancellationToken = default)
        {
            return await Client.GetAsync<UpdateModel[]>(Path, cancellationToken).ConfigureAwait(false);
        }
    }
}
