using System;
using SolviTec.DataFactories;
using SolviTec.Utils;
using Xunit;

namespace SolviTec.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ModelOpensThroughTheSettings()
        {
            using (var model = ModelFactory.getSELVAROModel())
            {
                Assert.NotEmpty(model.Artikli);
            }
        }
    }
}
