/*
 * Resizes and combines images with System.Drawing and returns each result as a new MemoryStream
 * rewound to 0, which the caller must dispose. TransformImage draws one image onto a canvas of the
 * requested size, and OverlapImage draws a second image over a base while keeping the base's size.
 * Both either stretch to the whole area or fit inside it with the aspect ratio kept and the
 * picture centred. Both also paint uncovered areas with a background picked from the source's or
 * base's alpha flags, and encode the result in that image's own format. Indexed formats go through
 * GetDrawablePixelFormat first. GetClipboardImage encodes the current clipboard image, as BMP
 * unless a format is given.
 */
using System;
using System.Linq;
using System.IO;

namespace UdonBoardMaker
{
    public class ImageUtil
    {
        /// <summary>
        /// A private constructor, so the class is used only through its static members.
        /// </summary>
        private ImageUtil() { }

        /// <summary>
        /// 画像に加工を加える
        /// </summary>
        /// <param name="imgSt">画像</param>
        /// <param name="width">加工後の横幅</param>
        /// <param name="height">加工後の縦幅</param>
        /// <param name="fill">true=加工後の領域を埋める false=アスペクト比指定に沿う</param>
        /// <param name="background">背景色（指定しない時はAlphaチャンネル有りはTransparent、Alphaチャンネル無しはWhite）</param>
        /// <returns>加工が施された画像</returns>
        public static Stream TransformImage(Stream imgSt, int width, int height, bool fill, System.Drawing.Brush background = null )
        {
            // Returned to the caller undisposed and rewound to 0; the caller owns it.
            MemoryStream retSt = new MemoryStream();
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(imgSt))
            {
                bitmap.SetResolution(96f, 96f);

                // With fill the rectangle keeps covering the whole canvas, so the source is
                // stretched to width×height regardless of aspect ratio.
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, width, height);
                if(background == null)
                {
                    // Without a brush, sources whose pixel format has the Alpha or PAlpha flag get
                    // a transparent background and all others get white.
                    if(((bitmap.PixelFormat & System.Drawing.Imaging.PixelFormat.Alpha) == System.Drawing.Imaging.PixelFormat.Alpha)
                        || ((bitmap.PixelFormat & System.Drawing.Imaging.PixelFormat.PAlpha) == System.Drawing.Imaging.PixelFormat.PAlpha))
                    {
                        background = System.Drawing.Brushes.Transparent;
                    }
                    else
                    {
                        background = System.Drawing.Brushes.White;
                    }
                }

                if (fill == false )
                {
                    // In fit mode the smaller ratio wins. A 400×400 source into 200×100 gives
                    // ratios 0.5 and 0.25, so 0.25 is used, giving a 100×100 rectangle with X =
                    // (200 - 100) / 2 = 50 and Y = 0. Ratios above 1 enlarge small sources.
                    decimal ratioW = (decimal)width / bitmap.Width;
                    decimal ratioH = (decimal)height / bitmap.Height;
                    decimal ratio = Math.Min(ratioW, ratioH);

                    // The int cast truncates; the clamp keeps the rectangle inside the canvas.
                    rect.Width = (int)(bitmap.Width * ratio);
                    if(rect.Width > width)
                    {
                        rect.Width = width;
                    }

                    if(width != rect.Width)
                    {
                        // Integer division centres the image; an odd margin leaves the extra pixel
                        // on the right, so 101 spare pixels give X = 50.
                        rect.X = (width - rect.Width) / 2;
                    }

                    rect.Height = (int)(bitmap.Height * ratio);
                    if(rect.Height > height)
                    {
                        rect.Height = height;
                    }

                    if(height != rect.Height)
                    {
                        rect.Y = (height - rect.Height) / 2;
                    }
                }

                // The output keeps the source pixel format, but palette formats are promoted as in
                // OverlapImage.
                using (System.Drawing.Bitmap tmpImage = new System.Drawing.Bitmap(width, height, GetDrawablePixelFormat(bitmap.PixelFormat)))
                {
                    // Both bitmaps are stamped at 96 DPI, so the saved output carries that
                    // resolution whatever the source had.
                    tmpImage.SetResolution(96f, 96f);
                    using (System.Drawing.Graphics grp = System.Drawing.Graphics.FromImage(tmpImage))
                    {
                        // Filling first makes letterbox margins and transparent source areas show
                        // the background.
                        grp.FillRectangle(background, 0, 0, tmpImage.Width, tmpImage.Height);
                        grp.DrawImage(bitmap, rect);
                    }
                    // Encoded with the source's own format, so a PNG comes back as a PNG.
                    tmpImage.Save(retSt, bitmap.RawFormat);
                    retSt.Position = 0;
                }
            }

            return retSt;
        }

        /// <summary>
        /// 画像に加工を加える
        /// </summary>
        /// <param name="imgStBase">加工の対象となる画像</param>
        /// <param name="imgSt">貼り付ける画像</param>
        /// <param name="fill">true=加工後の領域を埋める false=アスペクト比指定に沿う</param>
        /// <param name="background">背景色（指定しない時はAlphaチャンネル有りはTransparent、Alphaチャンネル無しはWhite）</param>
        /// <returns>加工が施された画像</returns>
        public static Stream OverlapImage(Stream imgStBase, Stream imgSt, bool fill, System.Drawing.Brush background = null)
        {
            MemoryStream retSt = new MemoryStream();
            using (System.Drawing.Bitmap bitmapBase = new System.Drawing.Bitmap(imgStBase))
            {
                bitmapBase.SetResolution(96f, 96f);

                using (System.Drawing.Bitmap bitmapPaste = new System.Drawing.Bitmap(imgSt))
                {
                    bitmapPaste.SetResolution(96f, 96f);

                    // With fill, the pasted picture is stretched over the whole base image, and
                    // the base's size always sets the output size.
                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmapBase.Width, bitmapBase.Height);
                    if (background == null)
                    {
                        if (((bitmapBase.PixelFormat & System.Drawing.Imaging.PixelFormat.Alpha) == System.Drawing.Imaging.PixelFormat.Alpha)
                            || ((bitmapBase.PixelFormat & System.Drawing.Imaging.PixelFormat.PAlpha) == System.Drawing.Imaging.PixelFormat.PAlpha))
                        {
                            background = System.Drawing.Brushes.Transparent;
                        }
                        else
                        {
                            background = System.Drawing.Brushes.White;
                        }
                    }

                    if (fill == false)
                    {
                        // This is the same fit as in TransformImage, with the base as the canvas:
                        // a 100×100 paste on a 300×200 base gives ratios 3 and 2, so the paste
                        // fills a 200×200 rectangle at X = 50, Y = 0.
                        decimal ratioW = (decimal)bitmapBase.Width / bitmapPaste.Width;
                        decimal ratioH = (decimal)bitmapBase.Height / bitmapPaste.Height;
                        decimal ratio = Math.Min(ratioW, ratioH);

                        rect.Width = (int)(bitmapPaste.Width * ratio);
                        if (rect.Width > bitmapBase.Width)
                        {
                            rect.Width = bitmapBase.Width;
                        }

                        if (bitmapBase.Width != rect.Width)
                        {
                            rect.X = (bitmapBase.Width - rect.Width) / 2;
                        }

                        rect.Height = (int)(bitmapPaste.Height * ratio);
                        if (rect.Height > bitmapBase.Height)
                        {
                            rect.Height = bitmapBase.Height;
                        }

                        if (bitmapBase.Height != rect.Height)
                        {
                            rect.Y = (bitmapBase.Height - rect.Height) / 2;
                        }
                    }

                    // Indexed bases are drawn into a 32-bit ARGB canvas instead.
                    System.Drawing.Imaging.PixelFormat pixelFormat = GetDrawablePixelFormat(bitmapBase.PixelFormat);

                    using (System.Drawing.Bitmap tmpImage = new System.Drawing.Bitmap(bitmapBase.Width, bitmapBase.Height, pixelFormat))
                    {
                        tmpImage.SetResolution(96f, 96f);
                        using (System.Drawing.Graphics grp = System.Drawing.Graphics.FromImage(tmpImage))
                        {
                            grp.FillRectangle(background, 0, 0, tmpImage.Width, tmpImage.Height);
                            // The base is drawn at its own size first, then the paste over it, so
                            // the base shows around the pasted rectangle.
                            grp.DrawImage(bitmapBase, new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), tmpImage.Size));
                            grp.DrawImage(bitmapPaste, rect);
                        }
                        // Saved in the base's format, which is why callers can reuse the base
                        // image's file extension.
                        tmpImage.Save(retSt, bitmapBase.RawFormat);
                        retSt.Position = 0;
                    }
                }
            }

            return retSt;
        }

        /// <summary>
        /// Graphicsで描画できるピクセルフォーマットを返す
        /// </summary>
        private static System.Drawing.Imaging.PixelFormat GetDrawablePixelFormat(System.Drawing.Imaging.PixelFormat pixelFormat)
        {
            // Graphics.FromImage throws for indexed (palette) formats, so any format with the
            // Indexed flag becomes Format32bppArgb; others pass through unchanged.
            if((pixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) == System.Drawing.Imaging.PixelFormat.Indexed)
            {
                pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            }
            return pixelFormat;
        }

        /// <summary>
        /// クリップボードデータから画像を取得する
        /// </summary>
        /// <param name="imageFormat">有りの場合はイメージの出力時にフォーマットを設定する。無しの場合は画像形式Bmp。</param>
        /// <returns>クリップボードデータデータ（画像）</returns>
        public static Stream GetClipboardImage(System.Drawing.Imaging.ImageFormat imageFormat = null)
        {
            MemoryStream retSt = null;

            if(imageFormat == null)
            {
                imageFormat = System.Drawing.Imaging.ImageFormat.Bmp;
            }

            // Uses the Windows Forms clipboard, which returns null when it holds no image; Save
            // then throws, so callers check for an image first.
            using (System.Drawing.Image clipboardImage = System.Windows.Forms.Clipboard.GetImage())
            {
                retSt = new MemoryStream();
                clipboardImage.Save(retSt, imageFormat);
                retSt.Position = 0;
            }

            return retSt;
        }
    }
}
