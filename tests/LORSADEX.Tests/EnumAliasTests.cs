using lorsadex.data.study;
using Xunit;

namespace LORSADEX.Tests
{
    public class EnumAliasTests
    {
        /// <summary>
        /// Test types that the screens set under their own names belong to their study type:
        /// upper tests in the 200s, venous tests in the 300s (lower ones run through DataTests).
        /// </summary>
        [Fact]
        public void CallerTestTypesBelongToTheirStudyType()
        {
            Assert.Equal(eStudyType.UPPER, CTest.GetStudyType(eTestType.UpperSteal));
            Assert.Equal(eStudyType.VENOUS, CTest.GetStudyType(eTestType.Venous_Reflux));
        }

        /// <summary>
        /// A history question excluded for lower studies, as the question dialog stores it (the
        /// names of the L forms joined), is hidden for a lower study and still shown for an upper one.
        /// </summary>
        [Fact]
        public void QuestionExcludedForLowerIsShownForUpper()
        {
            var question = new CQuestion { Question = "Claudication", FilterExclude = "LLL" };
            Assert.True(question.IsFiltered(eStudyType.Lower));
            Assert.False(question.IsFiltered(eStudyType.Upper));
        }
    }
}
