namespace Http
{
    // The box shape's interface (PointShape makes a box), as the shape class names it among its bases; no member of it is called.
    public interface IPointShape
    {
    }
}
