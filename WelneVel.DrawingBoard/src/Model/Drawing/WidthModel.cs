/*
 * Plain pair of a width's display name and its identifier.
 */
using System.Runtime.CompilerServices;

namespace WelneVel.DrawingBoard.Model.Drawing
{
    public class WidthModel
    {

        public string WidthName {get;set;}

        public string WidthId { get; set; }
    }
}
