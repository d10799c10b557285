/*
 * Declares an empty class with no fields, methods or behavior of its own.
 */
namespace DentedPixel
{
    public class LeanDummy
    {
    }
}
