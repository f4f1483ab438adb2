/*
 * Adds an awaitable extension that runs any IQueryable through EF Core's ToListAsync and returns
 * the materialized list as an IEnumerable.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyronor.LocalData
{
    public static class ContextExtensions
    {
        public static async Task<IEnumerable<T>> ToEnumerableAsync<T>(this IQueryable<T> queryable)
        {
            return await queryable.ToListAsync();
        }
    }
}
