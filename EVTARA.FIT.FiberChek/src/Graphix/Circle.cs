/*
 * Holds a circle as a center point and a radius. All three properties are virtual so a subclass
 * can redeclare them, as the overlay type does.
 */
namespace EVTARA.FIT.FiberChek.Graphix
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Circle
    {
        public Circle() { }
        public Circle(double x, double y, double r)
        {
            this.XCenter = x;
            this.YCenter = y;
            this.Radius = r;
        }

        public virtual double XCenter { get; set; }
        public virtual double YCenter { get; set; }
        public virtual double Radius { get; set; }

    }
}
