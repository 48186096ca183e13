using lorsadex.data.config;
using lorsadex.data.study;
using Xunit;

namespace LORSADEX.Tests
{
    public class EnumAliasTests
    {
        /// <summary>
        /// The screens set study types, test types and regions under their own names; the data
        /// model must read them back as its members.
        /// </summary>
        [Fact]
        public void CallerNamesReadBackAsDataModelMembers()
        {
            var study = new CStudy(eStudyType.Lower);
            CTest test = study.Tests.GetTest(eTestType.XQuickData, true);
            Assert.Same(test, study.Tests.GetTest(eTestType.lDoppler));
            Assert.Equal(study.StudyRec.StudyType, CTest.GetStudyType(test.TestType));
            Assert.Equal(eStudyType.UPPER, CTest.GetStudyType(eTestType.UpperSteal));
            Assert.Equal(eStudyType.VENOUS, CTest.GetStudyType(eTestType.Venous_Reflux));
            Assert.Equal(eStudyType.NotDefined, CTest.GetStudyType(eTestType.LorsadexPatient));
            Assert.Equal(eTestType.lABI, new CConfigTests().ConfigTest(eTestType.XBIconstant).TestType);

            var region = new CRegion(eRegionLocation.LeftThigh, eRegionAttribute.IsLeft);
            Assert.True(region.IsLocation(eRegionLocation.thighHigh));
            Assert.True(region.IsAttribute(eRegionAttribute.left) && !region.IsAttribute(eRegionAttribute.Right));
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
