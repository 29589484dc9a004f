/*
 * Holds one image on the composer sheet, with the rectangle it is drawn in and the state Restore
 * uses to animate it back. ImageX and ImageY move that rectangle without changing its size. The
 * Point constructor sizes the rectangle to the image itself.
 */
using System.Drawing;

namespace PreviewControls
{
    class ImageDataContainer
    {
        private Image image;
        private Rectangle displayArea;
        /*Timer Members for restore animation*/
        private Point target;
        /// <summary>
        /// Where Restore moves the image, and how far each timer tick moves it on each axis; the
        /// step is subtracted from the position.
        /// </summary>
        private float hSpan;
        private float vSpan;
        

        public Image Image
        {
            get { return image; }
        }

        public Rectangle DisplayArea
        {
            get { return displayArea; }
            set { displayArea = value; }
        }

        public Point Target
        {
            get { return target; }
            set { target = value; }
        }

        public int ImageX
        {
            get { return displayArea.X; }
            set { displayArea.X = value; }
        }

        public int ImageY
        {
            get { return displayArea.Y; }
            set { displayArea.Y = value; }
        }

        public float HSpan
        {
            get { return hSpan; }
            set { hSpan = value; }
        }

        public float VSpan
        {
            get { return vSpan; }
            set { vSpan = value; }
        }

        public ImageDataContainer(Image img, Rectangle dspArea)
        {
            this.image = img;
            this.displayArea = dspArea;
        }

        /// <summary>
        /// Leaves the display area at the origin with zero size.
        /// </summary>
        public ImageDataContainer(Image img)
            : this(img, new Rectangle())
        {
        }

        public ImageDataContainer(Image img, Point p)
            :this(img, new Rectangle(p, img.Size))
        {
        }
    }
}
