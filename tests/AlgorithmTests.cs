using System.Linq;
using Xunit;
using static VoidReferenceDetection.Tests.TestHost;

namespace VoidReferenceDetection.Tests
{
    public class AlgorithmTests
    {
        [Fact]
        public void ExecuteMarksTheJointWithOneDarkVoidAsDefect()
        {
            var joint = Run(OneVoid());

            Assert.Equal(1, joint.Value("Ausschuss_Rule_1"));
            Assert.Equal(1, joint.Value("NumberVoids_Rule_1"));
        }
    }
}
