// Stand-in for SQL Server: SQL Server takes TimeSpan values for its "time" columns; SQLite has no
// such type, so inserts and updates hand them on as text "hh:mm:ss" (TimeSpan format "c").
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Infrastructure.Interception;
using System.Linq;

namespace SqlServerStandIn
{
    public class TimeCommandTreeInterceptor : IDbCommandTreeInterceptor
    {
        public void TreeCreated(DbCommandTreeInterceptionContext interceptionContext)
        {
            var insert = interceptionContext.Result as DbInsertCommandTree;
            if (insert != null && HasTime(insert.SetClauses))
            {
                interceptionContext.Result = new DbInsertCommandTree(insert.MetadataWorkspace, insert.DataSpace,
                    insert.Target, Rewrite(insert.SetClauses), insert.Returning);
            }
            var update = interceptionContext.Result as DbUpdateCommandTree;
            if (update != null && HasTime(update.SetClauses))
            {
                interceptionContext.Result = new DbUpdateCommandTree(update.MetadataWorkspace, update.DataSpace,
                    update.Target, update.Predicate, Rewrite(update.SetClauses), update.Returning);
            }
        }

        private static bool HasTime(IList<DbModificationClause> clauses)
        {
            return clauses.OfType<DbSetClause>().Any(c => (c.Value as DbConstantExpression)?.Value is TimeSpan);
        }

        private static ReadOnlyCollection<DbModificationClause> Rewrite(IList<DbModificationClause> clauses)
        {
            return clauses.Select(clause =>
            {
                var set = clause as DbSetClause;
                var constant = set?.Value as DbConstantExpression;
                if (constant == null || !(constant.Value is TimeSpan))
                    return clause;
                // SQL Server's time type holds only 00:00:00 to 23:59:59.9999999 and rejects other
                // values; format "c" here writes those too, e.g. 1 day 2 hours as "1.02:00:00".
                string text = ((TimeSpan)constant.Value).ToString("c");
                return DbExpressionBuilder.SetClause(set.Property, DbExpression.FromString(text));
            }).ToList().AsReadOnly();
        }
    }
}
