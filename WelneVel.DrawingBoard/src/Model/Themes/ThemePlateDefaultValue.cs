/*
 * Applies theme default values at most once, picking one of the subject-specific setters by the
 * ThemeType code held in shared static state.
 */
namespace WelneVel.DrawingBoard.Model.Themes
{
    public partial class ThemePlateDefaultValue
    {
        public static void SetThemesDefaultValue()
        {
            if (IsInite)
            {
                return;
            }
            // The flag is set before the setter runs, so a setter that throws is not retried on
            // later calls.
            IsInite = true;

            switch (ThemeType)
            {
                case "21":
                    SetThemesDefaultValueOfMath();
                    break;
                case "22":
                    SetThemesDefaultValueOfChinese();
                    break;
                case "23":
                    SetThemesDefaultValueOfEnglish();
                    break;
                // Any unmatched code, including null, falls back to the same setter as "22".
                default:
                    SetThemesDefaultValueOfChinese();
                    break;
            }
        }
    }
}
