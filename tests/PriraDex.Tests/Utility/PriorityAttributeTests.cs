using System.Linq;
using IXDELIA.PriraDex.Utility.Attribute;
using Xunit;

namespace PriraDex.Tests.Utility
{
    public class PriorityAttributeTests
    {
        [Priority(300)]
        private class PrioritizedModule { }

        [Fact]
        public void CatalogReadsThePriorityFromTheAttributeData()
        {
            // As PrioritizedDirectoryModuleCatalog reads it in its loader domain: by full name,
            // the first constructor argument as int.
            var attr = typeof(PrioritizedModule).GetCustomAttributesData()
                .FirstOrDefault(cad => cad.Constructor.DeclaringType != null
                    && cad.Constructor.DeclaringType.FullName == "IXDELIA.PriraDex.Utility.Attribute.PriorityAttribute");

            Assert.NotNull(attr);
            Assert.Equal(300, (int)attr.ConstructorArguments[0].Value);
        }
    }
}
