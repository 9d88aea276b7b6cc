/*
 * Checks that WhereBuilder ignores blank, null and empty-builder clauses, and that it wraps each
 * kept clause, including a nested builder's joined clauses, in parentheses joined by AND after one
 * leading WHERE.
 */
using Xunit;

namespace Fetch.Common.Tests
{
    public class WhereBuilderTests
    {
        [Fact]
        public void AddAndJoinsClausesAndBuildersIgnoringEmptyOnes()
        {
            WhereBuilder inner = new WhereBuilder();
            inner.AddAnd("b = 2");
            inner.AddAnd("c = 3");
            WhereBuilder where = new WhereBuilder();
            Assert.Equal("", where.EndString());
            where.AddAnd("  ");
            where.AddAnd((string)null);
            where.AddAnd(new WhereBuilder());
            Assert.Equal(0, where.Length);
            where.AddAnd("a = 1");
            where.AddAnd(inner);
            Assert.Equal(" WHERE  ( a = 1 )  AND (  ( b = 2 )  AND ( c = 3 )  ) ", where.EndString());
        }
    }
}
