/*
 * Builds solid-colour images in memory, passes them through ImageUtil.OverlapImage and
 * ImageUtil.TransformImage, and reads the returned stream back as a Bitmap to check the output
 * format, size and sample pixels. The pixel rows checked mark where the fitted picture should
 * start and end. MakeImage supplies the inputs, Result checks that the output stream is rewound,
 * and AssertColor compares pixels with a tolerance.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace UdonBoardMaker.Tests
{
    public class ImageUtilTests
    {
        /// <summary>
        /// Returns an open MemoryStream that the caller must dispose, rewound to 0 so the code
        /// under test reads from the start.
        /// </summary>
        private static Stream MakeImage(int width, int height, Color color, ImageFormat format, PixelFormat pixelFormat = PixelFormat.Format32bppArgb)
        {
            MemoryStream st = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(width, height, pixelFormat))
            {
                using (Graphics grp = Graphics.FromImage(bitmap))
                {
                    grp.Clear(color);
                }
                bitmap.Save(st, format);
            }
            st.Position = 0;
            return st;
        }

        private static ImageFormat Format(string name)
        {
            // Maps a name such as "Png" to the static ImageFormat property, because attribute
            // arguments must be constants and cannot hold ImageFormat objects.
            return (ImageFormat)typeof(ImageFormat).GetProperty(name).GetValue(null);
        }

        private static Bitmap Result(Stream st)
        {
            // The method under test must hand back its stream already rewound.
            Assert.Equal(0, st.Position);
            return new Bitmap(st);
        }

        private static void AssertColor(Color expected, Color actual)
        {
            // Each channel may differ by up to 8, which allows small shifts from compression or
            // resampling.
            Assert.InRange(actual.A, expected.A - 8, expected.A + 8);
            // A fully transparent pixel has no meaningful colour, so only alpha is compared.
            if (expected.A == 0)
            {
                return;
            }
            Assert.InRange(actual.R, expected.R - 8, expected.R + 8);
            Assert.InRange(actual.G, expected.G - 8, expected.G + 8);
            Assert.InRange(actual.B, expected.B - 8, expected.B + 8);
        }

        [Theory]
        [InlineData("Png")]
        [InlineData("Gif")]
        public void OverlapImageFitsThePasteIntoTheBase(string format)
        {
            // A 300x100 paste fitted to a 200-wide base scales by 2/3 to about 200x66.7, centred
            // from y≈66.7, so rows 67–132 should be blue and rows 66 and 133 red.
            using (Stream baseSt = MakeImage(200, 200, Color.Red, Format(format)))
            using (Stream pasteSt = MakeImage(300, 100, Color.Blue, ImageFormat.Png))
            using (Stream st = ImageUtil.OverlapImage(baseSt, pasteSt, false))
            using (Bitmap result = Result(st))
            {
                Assert.Equal(Format(format), result.RawFormat);
                Assert.Equal(new Size(200, 200), result.Size);
                AssertColor(Color.Red, result.GetPixel(100, 10));
                AssertColor(Color.Red, result.GetPixel(100, 66));
                AssertColor(Color.Blue, result.GetPixel(100, 67));
                AssertColor(Color.Blue, result.GetPixel(100, 132));
                AssertColor(Color.Red, result.GetPixel(100, 133));
            }
        }

        [Fact]
        public void OverlapImageWithFillCoversTheWholeBase()
        {
            using (Stream baseSt = MakeImage(200, 200, Color.Red, ImageFormat.Png))
            using (Stream pasteSt = MakeImage(100, 50, Color.Blue, ImageFormat.Png))
            using (Stream st = ImageUtil.OverlapImage(baseSt, pasteSt, true))
            using (Bitmap result = Result(st))
            {
                AssertColor(Color.Blue, result.GetPixel(150, 150));
            }
        }

        [Theory]
        [InlineData("Png", 0, 0, 0, 0)]
        [InlineData("Jpeg", 255, 255, 255, 255)]
        public void TransformImageFitsAndFillsTheMargin(string format, int a, int r, int g, int b)
        {
            // JPEG stores no alpha channel, so that source is made without one.
            PixelFormat pixelFormat = format == "Png" ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb;
            // 400x200 fitted into 100x100 scales by 1/4 to 100x50, centred at rows 25–74. The
            // margin is expected to be transparent for PNG and white for JPEG.
            using (Stream src = MakeImage(400, 200, Color.Blue, Format(format), pixelFormat))
            using (Stream st = ImageUtil.TransformImage(src, 100, 100, false))
            using (Bitmap result = Result(st))
            {
                Assert.Equal(Format(format), result.RawFormat);
                Assert.Equal(new Size(100, 100), result.Size);
                AssertColor(Color.FromArgb(a, r, g, b), result.GetPixel(50, 10));
                AssertColor(Color.Blue, result.GetPixel(50, 26));
                AssertColor(Color.Blue, result.GetPixel(50, 73));
                AssertColor(Color.FromArgb(a, r, g, b), result.GetPixel(50, 90));
            }
        }

        [Fact]
        public void TransformImageTakesAPaletteImage()
        {
            // Saved as GIF, the source is stored with a palette, and the margin is expected to be
            // white.
            using (Stream src = MakeImage(400, 200, Color.Blue, ImageFormat.Gif))
            using (Stream st = ImageUtil.TransformImage(src, 100, 100, false))
            using (Bitmap result = Result(st))
            {
                Assert.Equal(new Size(100, 100), result.Size);
                AssertColor(Color.Blue, result.GetPixel(50, 50));
                AssertColor(Color.White, result.GetPixel(50, 10));
            }
        }
    }
}
