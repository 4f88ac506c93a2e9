using VALRITO.Libraries.Common.ProductSecurity;
using Xunit;

namespace Backend.Tests.Core.Common
{
    public class CommonTests
    {
        [Theory]
        [InlineData("not a key")]              // unreadable: the check's failure is a refusal
        [InlineData("ZGF0YQ==:c2lnbmF0dXJl")] // readable, but not signed by the maker
        public void ProductKeyCheck_RefusesEveryMadeUpKey(string key)
        {
            Assert.False(SerialKeyVerification.KeyIsValid(ProductCategory.EntireSuite, "Customer", key));
        }
    }
}
