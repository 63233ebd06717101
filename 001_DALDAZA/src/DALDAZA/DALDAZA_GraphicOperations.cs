using System.Windows.Forms;
using System.Data.SqlTypes;
using System.Drawing;
using System.Timers;
using System.ServiceProcess;
using System.DirectoryServices;
using System.Management;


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
