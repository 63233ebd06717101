using System.Drawing;


namespace DALDAZA
{
    public class GraphicOperations
    {
        public static Image ClipImage(Image image, Rectangle rect)
        {
            Rectangle newImString = rect;
            Bitmap resultImage2 = ((Bitmap)image).Clone(newImString, image.PixelFormat);
            return resultImage2;
        }


    }
}
