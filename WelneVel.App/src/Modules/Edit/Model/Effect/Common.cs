/*
 * Enums classifying editor effects and markup shapes. They also give the corner an arrow line
 * starts from, numbered clockwise from TopLeft at 1.
 */
namespace WelneVel.App.Modules.Edit.Model.Effect
{
    public enum EffectType
    {
        None,
        Chartlet,
        Markup,
        Character,
        Cursor
    }

    public enum EffectMarkupType
    {
        None,
        Rectangle,
        Ellipse,
        Line
    }

    public enum MarkupArrowLineCreateDirection
    {
        TopLeft = 1,    //左上角
        TopRight,       //右上角
        BottomRight,    //右下角
        BottomLeft,     //左下角
    }
}
