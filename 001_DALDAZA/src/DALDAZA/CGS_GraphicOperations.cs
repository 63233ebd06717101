/*
 * Copies a rectangular region of a bitmap into a new image, keeping its pixel format.
 */
using System.Drawing;


namespace DALDAZA
{
    public class GraphicOperations
    {
        public static Image ClipImage(Image image, Rectangle rect)
        {
            return ((Bitmap)image).Clone(rect, image.PixelFormat);
        }


    }
}
