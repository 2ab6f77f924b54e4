namespace Http
{
    // The compound shape's interface, as the shape class names it among its bases; no member of it is called.
    public interface ICompoundShape
    {
    }
}
