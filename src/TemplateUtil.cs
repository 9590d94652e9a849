/*
 * Reads template zip archives and builds image boards from them. Scanning lists the .zip files of
 * a folder, classifies each by the root element of its data.xml, finds the image entry that
 * data.xml references and decodes a 64×64 preview; UpdateTemplateList reuses previews of unchanged
 * templates. MakeImageBoardFromClipboard copies a template into the App's working folder, stores
 * the clipboard image under its SHA-256 name and points data.xml at it. It then deletes the
 * replaced image entries and moves the zip to the output folder under a free name. Reading errors
 * become Unknown or null results, building errors a message box, and ClearTemporaryFile runs after
 * each build attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Windows;
using System.Windows.Media;


namespace UdonBoardMaker
{
    /// <summary>
    /// Udonariumテンプレートファイルから有用な情報を取得するユーティリティクラス
    /// </summary>
    public class TemplateUtil
    {
        private TemplateUtil() { }

        /// <summary>
        /// 指定したフォルダ直下から、Udonariumテンプレートファイルと思われる情報を作る
        /// </summary>
        /// <param name="templateDirPath">テンプレートフォルダのパス</param>
        /// <returns>テンプレート情報一覧（キー＝ファイル名、値＝テンプレート情報）</returns>
        public static Dictionary<string, TemplateFileInfo> MakeTemplateList(string templateDirPath)
        {
            // Only files directly in the folder are read; each helper below reopens the archive on
            // its own, so every template is opened up to three times per scan.
            Dictionary<string, TemplateFileInfo> retTemplateInfs = new Dictionary<string, TemplateFileInfo>();
            foreach(string f in System.IO.Directory.GetFiles(templateDirPath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(f);
                // The extension is compared in lowercase, so .ZIP is accepted; other files are
                // ignored without checking their content.
                if (fi.Extension.ToLower() != ".zip")
                {
                    continue;
                }

                TemplateFileInfo tfi = new TemplateFileInfo();
                tfi.FilePath = fi.FullName;
                tfi.UpdateTime = fi.LastWriteTime;
                // Order matters: the image lookup chooses its XPath from Type, and the preview is
                // skipped unless IsExistImage is true.
                tfi.Type = GetTemplateType(tfi.FilePath);
                tfi.TargetImageFileName = GetTemplateImageFileName(tfi);
                tfi.IsExistImage = tfi.TargetImageFileName != null;
                tfi.PreviewImage = GetTemplatePreviewImage(tfi);

                // Keyed by file name without extension; Dictionary.Add throws on a repeated key.
                retTemplateInfs.Add(tfi.FileName, tfi);
            }

            return retTemplateInfs;
        }

        /// <summary>
        /// 指定したフォルダ直下から、Udonariumテンプレートファイルと思われる情報を更新する
        /// </summary>
        /// <param name="templateDirPath">テンプレートフォルダのパス</param>
        /// <param name="previewList">既存のプレビュー画像データ</param>
        /// <returns>テンプレート情報一覧（キー＝ファイル名、値＝テンプレート情報）</returns>
        public static Dictionary<string, TemplateFileInfo> UpdateTemplateList(string templateDirPath, Dictionary<string, TemplateFileInfo> previewList)
        {
            // With no cache to reuse, a full scan is done.
            if((previewList == null) || (previewList.Count <= 0))
            {
                return MakeTemplateList(templateDirPath);
            }

            Dictionary<string, TemplateFileInfo> retTemplateInfs = new Dictionary<string, TemplateFileInfo>();
            foreach(string f in System.IO.Directory.GetFiles(templateDirPath))
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(f);
                if (fi.Extension.ToLower() != ".zip")
                {
                    continue;
                }

                TemplateFileInfo tfi = new TemplateFileInfo();
                tfi.FilePath = fi.FullName;
                tfi.UpdateTime = fi.LastWriteTime;
                tfi.Type = GetTemplateType(tfi.FilePath);
                tfi.TargetImageFileName = GetTemplateImageFileName(tfi);
                tfi.IsExistImage = tfi.TargetImageFileName != null;
                // A preview is reused only when the cached entry of the same name matches on write
                // time, type and image entry, so rewriting the zip forces a fresh decode.
                if(previewList.ContainsKey(tfi.FileName))
                {
                    TemplateFileInfo orgTfi = previewList[tfi.FileName];
                    if(   (orgTfi.UpdateTime == tfi.UpdateTime)
                        &&(orgTfi.Type == tfi.Type)
                        &&(orgTfi.TargetImageFileName == tfi.TargetImageFileName)
                        &&(orgTfi.IsExistImage == tfi.IsExistImage) )
                    {
                        tfi.PreviewImage = orgTfi.PreviewImage;
                    }
                }
                // Also reached when the cached preview was null, so a template without a preview
                // is retried on each update.
                if(tfi.PreviewImage == null)
                {
                    tfi.PreviewImage = GetTemplatePreviewImage(tfi);
                }

                // The result is built fresh: templates removed from the folder drop out, and
                // previewList is left unchanged.
                retTemplateInfs.Add(tfi.FileName, tfi);
            }

            return retTemplateInfs;
        }

        /// <summary>
        /// Only a data.xml at the archive root counts; a text-note or terrain root element picks
        /// the type, and any other root, a missing entry, an unreadable zip or invalid XML yields
        /// Unknown.
        /// </summary>
        private static TemplateType GetTemplateType(string filePath)
        {
            TemplateType templateType = TemplateType.Unknown;
            try
            {
                using(ZipArchive za = ZipFile.OpenRead(filePath))
                {
                    ZipArchiveEntry znXmlFile = za.GetEntry("data.xml");
                    if(znXmlFile == null)
                    {
                        // data.xmlが無いのでUdonariumテンプレートではない
                        return TemplateType.Unknown;
                    }
                    
                    using(Stream xmlStream = znXmlFile.Open())
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        // With no resolver, DTDs and external resources referenced by the XML are
                        // not fetched.
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(xmlStream);

                        // data.xmlのルートノードの名称によってテンプレートの種別を確定する
                        switch(xmlDoc.DocumentElement.LocalName)
                        {
                            case "text-note":
                                templateType = TemplateType.TextNote;
                                break;
                            case "terrain":
                                templateType = TemplateType.Terrain;
                                break;
                        }
                    }
                }
            }
            catch(Exception) { }

            return templateType;
        }

        /// <summary>
        /// Needs tfi.Type already set: TextNote and Terrain each read their identifier from a fixed
        /// XPath, and Unknown yields no name. Returns the matching entry's full name, or null when
        /// there is none.
        /// </summary>
        private static string GetTemplateImageFileName(TemplateFileInfo tfi)
        {
            string retImageFileName = null;
            try
            {
                using(ZipArchive za = ZipFile.OpenRead(tfi.FilePath))
                {
                    // テンプレートファイルに含まれている画像ファイル名を取得
                    string targetImageName = null;
                    ZipArchiveEntry znXmlFile = za.GetEntry("data.xml");
                    if (znXmlFile == null)
                    {
                        // data.xmlが無いのでUdonariumテンプレートではない
                        return retImageFileName;
                    }

                    using (Stream xmlStream = znXmlFile.Open())
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(xmlStream);

                        XmlNode targetNode;

                        // テンプレートの種別によって置換対象のデータを取得する
                        switch (tfi.Type)
                        {
                            case TemplateType.TextNote:
                                targetNode = xmlDoc.SelectSingleNode("/text-note/data[@name='text-note']/data[@name='image']/data[@name='imageIdentifier']");
                                if(targetNode != null)
                                {
                                    targetImageName = targetNode.InnerText;
                                }
                                break;
                            case TemplateType.Terrain:
                                targetNode = xmlDoc.SelectSingleNode("/terrain/data[@name='terrain']/data[@name='image']/data[@name='wall']");
                                if (targetNode != null)
                                {
                                    targetImageName = targetNode.InnerText;
                                }
                                break;
                        }
                    }

                    // An absent or empty identifier means the template has no image.
                    if(string.IsNullOrEmpty(targetImageName))
                    {
                        return retImageFileName;
                    }

                    // The first entry whose name without extension matches the identifier
                    // case-insensitively wins: identifier abc matches images/ABC.png and returns
                    // images/ABC.png, folder included.
                    foreach(ZipArchiveEntry en in za.Entries)
                    {
                        // An entry name that the path call rejects is skipped rather than ending
                        // the scan.
                        try
                        {
                            string pickupEnName = en.FullName;
                            if(System.IO.Path.GetFileNameWithoutExtension(pickupEnName).ToLower() == targetImageName.ToLower())
                            {
                                retImageFileName = pickupEnName;
                                break;
                            }
                        }
                        catch(Exception) { }
                    }
                }
            }
            catch(Exception) { }

            return retImageFileName;
        }

        /// <summary>
        /// Null whenever the template has no image, the entry is missing or decoding fails.
        /// </summary>
        private static ImageSource GetTemplatePreviewImage(TemplateFileInfo tfi)
        {
            ImageSource retImageSource = null;
            try
            {
                if (tfi.IsExistImage == false)
                {
                    return retImageSource;
                }

                using (ZipArchive za = ZipFile.OpenRead(tfi.FilePath))
                {

                    // Looked up by the exact full name found earlier, so folder paths work.
                    ZipArchiveEntry tarFile = za.GetEntry(tfi.TargetImageFileName);
                    if (tarFile == null)
                    {
                        // テンプレートに画像ファイルが無いのでプレビューは無し
                        return retImageSource;
                    }

                    using (Stream st = tarFile.Open())
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Copied into memory so the decoder gets a seekable stream; with
                            // OnLoad, EndInit decodes it fully, so the streams can be disposed
                            // right after.
                            st.CopyTo(ms);
                            ms.Position = 0;

                            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
                            bi.BeginInit();
                            bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                            bi.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
                            // Setting both sizes decodes to exactly 64×64, stretching non-square
                            // images.
                            bi.DecodePixelWidth = 64;
                            bi.DecodePixelHeight = 64;
                            bi.StreamSource = ms;
                            bi.EndInit();
                            // Freezing makes the image read-only so it can be used from other
                            // threads.
                            bi.Freeze();

                            retImageSource = bi;
                        }
                    }
                }
            }
            catch(Exception) { }

            return retImageSource;
        }

        /// <summary>
        /// Builds a board from the clipboard image and opens Explorer with the new zip selected;
        /// failures are shown in a message box instead of thrown.
        /// </summary>
        public static void MakeImageBoardFromClipboard(TemplateFileInfo tfi)
        {
            string outFilePath = string.Empty;

            try
            {
                // Checked through the WPF clipboard; any other content only shows a notice, and
                // the finally block still runs ClearTemporaryFile on that return.
                if (Clipboard.ContainsImage())
                {
                    using (Stream st = ImageUtil.GetClipboardImage())
                    {
                        outFilePath = MakeImageBoard_Image(tfi, st);
                    }
                }
                else
                {
                    MessageBox.Show("クリップボード上にあるデータは取り扱えません。\r\n\r\n対応データ形式：画像", CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            catch(Exception e)
            {
                // Reached for any build error, including the 2 MB limit, a template of Unknown
                // type and IO failures.
                MessageBox.Show("イメージボードの作成に失敗しました。\r\n\r\n" + e.Message, CommonDefine.AppName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                outFilePath = string.Empty;
            }
            finally
            {
                ((App)Application.Current).ClearTemporaryFile();
            }

            // Empty means an error or one of MakeImageBoard_Image's early returns; in both cases
            // Explorer is not opened.
            if (string.IsNullOrEmpty(outFilePath))
            {
                // 作成失敗しているので終了
                return;
            }

            // 作成成功したファイルのある場所を開く
            System.Diagnostics.Process.Start("explorer.exe", string.Format("/e,/select,\"{0}\"", outFilePath));

        }

        /// <summary>
        /// クリップボード画像からイメージボードを作る
        /// </summary>
        /// <param name="tfi">元とするイメージボード情報</param>
        /// <param name="st">クリップボード画像</param>
        /// <returns>イメージボードを作成した場所（作成に失敗した時は空）</returns>
        private static string MakeImageBoard_Image(TemplateFileInfo tfi, Stream st)
        {
            // Returned empty on the early exits below; otherwise it holds the final output path.
            string retFilePath = string.Empty;

            App app = (App)Application.Current;
            // Recreated in case the working folder was removed after startup.
            if(Directory.Exists(app.TemporaryPath) == false)
            {
                Directory.CreateDirectory(app.TemporaryPath);
            }

            // The working copy is named from the current time down to ten-thousandths of a second
            // and recorded right away, so ClearTemporaryFile removes it whatever happens next.
            string tmpFileName = DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".zip";
            string targetTmpFilePath = Path.Combine(app.TemporaryPath, tmpFileName);

            // 作業用ファイルを作る
            System.IO.File.Copy(tfi.FilePath, targetTmpFilePath);

            // 作業用ファイルを記録
            app.AddTemporaryFileInfo(targetTmpFilePath);

            // ファイル名を画像ファイルのハッシュ値に置き換える
            string hashFileName = string.Empty;
            // Filled by the XML editors with the identifiers that the new image replaced, for
            // deletion at the end.
            List<string> removeFileNames = new List<string>();
            // Update mode writes the changes when the archive is disposed at the end of this
            // block, which must happen before the file is moved.
            using (ZipArchive za = ZipFile.Open(targetTmpFilePath, ZipArchiveMode.Update))
            {
                // 元とするイメージボードの画像があれば置き換える、なければ新規に配置する
                if(GetTemplateImageFileName(tfi) != null)
                {

                    // 対象画像の取得
                    ZipArchiveEntry oldImgFile = za.GetEntry(tfi.TargetImageFileName);
                    // The entry name was stored at scan time; if the copy lacks it, the method
                    // gives up with an empty path.
                    if (oldImgFile == null)
                    {
                        return retFilePath;
                    }

                    using (Stream oldImgst = oldImgFile.Open())
                    {
                        // 貼り付け対象画像を画像処理できるようにチューニング
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The clipboard image is buffered in a fresh stream at position 0 for
                            // OverlapImage, which fits it inside the old image without fill and
                            // keeps the old image's size and format.
                            st.CopyTo(ms);
                            ms.Position = 0;

                            // 既存の画像に貼り付け、画像から出力
                            using (Stream newImgSt = ImageUtil.OverlapImage(oldImgst, ms, false))
                            {
                                // The limit is 2,097,152 bytes of encoded output; the exception
                                // reaches the caller's message box, and the working copy is never
                                // moved to the output folder.
                                if (newImgSt.Length > CommonDefine.Image_MaxSize)
                                {
                                    throw new Exception("作成した画像のサイズが上限の2MBを超えました。");
                                }
                                // 出力した画像のハッシュ値からファイル名を取得
                                using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
                                {
                                    newImgSt.Position = 0;
                                    // The 32-byte SHA-256 digest becomes 64 lowercase hex digits,
                                    // with byte 0x0a giving 0a; the old image's extension is then
                                    // appended, which matches because OverlapImage keeps the base
                                    // format.
                                    byte[] bs = sha256.ComputeHash(newImgSt);
                                    for (int i = 0; i < bs.Length; i++)
                                    {
                                        hashFileName += string.Format("{0:x2}", bs[i]);
                                    }
                                }
                                hashFileName += Path.GetExtension(tfi.TargetImageFileName);
                                // 作業用ファイルに新規イメージデータとして出力
                                using (Stream newImgFileStream = za.CreateEntry(hashFileName).Open())
                                {
                                    newImgSt.Position = 0;
                                    newImgSt.CopyTo(newImgFileStream);
                                    newImgFileStream.Flush();
                                    newImgFileStream.Close();
                                }
                            }
                        }
                    }
                }
                else
                {

                    // 貼り付け対象画像を元にして新規イメージデータとして画像出力
                    using (Stream imgFileStream = ImageUtil.GetClipboardImage(System.Drawing.Imaging.ImageFormat.Png))
                    {
                        // Without an existing image, the clipboard is read again as PNG and stored
                        // unscaled, with the same size limit.
                        if (imgFileStream.Length > CommonDefine.Image_MaxSize)
                        {
                            throw new Exception("作成した画像のサイズが上限の2MBを超えました。");
                        }
                        // 出力した画像のハッシュ値からファイル名を取得
                        using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
                        {
                            imgFileStream.Position = 0;
                            byte[] bs = sha256.ComputeHash(imgFileStream);
                            for (int i = 0; i < bs.Length; i++)
                            {
                                hashFileName += string.Format("{0:x2}", bs[i]);
                            }
                        }
                        // .png matches the PNG encoding requested above.
                        hashFileName += ".png";
                        // 作業用ファイルに新規イメージデータとして出力
                        using (Stream newImgFileStream = za.CreateEntry(hashFileName).Open())
                        {
                            imgFileStream.Position = 0;
                            imgFileStream.CopyTo(newImgFileStream);
                            newImgFileStream.Flush();
                            newImgFileStream.Close();
                        }
                    }
                }

                // data.xmlに設定されているファイル名を変更する
                ZipArchiveEntry dataXmlZn = za.GetEntry("data.xml");
                // Without data.xml there is nothing to repoint, so an empty path is returned.
                if (dataXmlZn == null)
                {
                    return retFilePath;
                }
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                using (Stream xmlStream = dataXmlZn.Open())
                {
                    xmlDoc.Load(xmlStream);
                }

                // The editors write the hash name without extension into data.xml and collect the
                // replaced identifiers; an Unknown template throws here.
                switch (tfi.Type)
                {
                    case TemplateType.TextNote:
                        MakeImageBoard_Image_EditXML_TextNote(xmlDoc, hashFileName, ref removeFileNames);
                        break;
                    case TemplateType.Terrain:
                        MakeImageBoard_Image_EditXML_Terrain(xmlDoc, hashFileName, ref removeFileNames);
                        break;
                    default:
                        throw new InvalidOperationException();
                }
                using (Stream newXmlStream = dataXmlZn.Open())
                {
                    // Truncating first stops a shorter document from leaving bytes of the old one
                    // at the end of the entry.
                    newXmlStream.SetLength(0);
                    xmlDoc.Save(newXmlStream);
                }


                // 不要になったファイルを除去
                foreach (ZipArchiveEntry zn in za.Entries.ToArray())
                {
                    // Compared by name without extension and case-insensitively, as the lookup does,
                    // against identifiers from data.xml; entries in subfolders with a matching name
                    // are also removed.
                    if (removeFileNames.FindIndex(n => n.ToLower() == Path.GetFileNameWithoutExtension(zn.Name).ToLower()) >= 0)
                    {
                        // Entries are snapshotted with ToArray above because deleting changes the
                        // collection while it is enumerated.
                        zn.Delete();
                    }
                }

            }

            // The output folder comes from the settings and is created when missing.
            if(Directory.Exists(app.OutputDirPath) == false)
            {
                Directory.CreateDirectory(app.OutputDirPath);
            }
            // The base name has minute resolution; on a clash the loop tries the suffixes " (2)",
            // " (3)" and so on until it finds a free name.
            string outFileName = "xml_ImageBoard_" + DateTime.Now.ToString("yyyy-MM-dd_HHmm");
            string counter = string.Empty;
            int c = 2;
            while (true)
            {
                retFilePath = Path.Combine(app.OutputDirPath, outFileName + counter + ".zip");
                if (System.IO.File.Exists(retFilePath) == false)
                {
                    break;
                }
                counter = string.Format(" ({0})", c);
                c++;
            }

            // Moving the working copy out means ClearTemporaryFile later finds it gone and drops
            // it from the list.
            System.IO.File.Move(targetTmpFilePath, retFilePath);

            return retFilePath;
        }

        /// <summary>
        /// Rewrites the first image-typed data node that has no name attribute or whose name is
        /// imageIdentifier, compared case-insensitively, then stops; other nodes stay untouched.
        /// </summary>
        private static void MakeImageBoard_Image_EditXML_TextNote(XmlDocument xmlDoc, string imgFileName, ref List<string> removeFileNames)
        {
            XmlNodeList prototypeNodeList = xmlDoc.SelectNodes("/text-note/data[@name='text-note']/data[@name='image']/data[@type='image']");
            foreach (XmlNode nd in prototypeNodeList)
            {

                XmlNode attrNode = nd.Attributes.GetNamedItem("name");
                if((attrNode != null) && (attrNode.Value.ToLower() != "imageIdentifier".ToLower()))
                {
                    continue;
                }

                string oldFileName = nd.InnerText;
                // Only the name without extension is stored, matching how identifiers are looked
                // up.
                nd.InnerText = Path.GetFileNameWithoutExtension(imgFileName);

                if(string.IsNullOrEmpty(oldFileName))
                {
                    // すでにimageIdentifierは設定済みなので、画像がなかった＝画像を新規で貼り付けた時
                    return;
                }

                // The old identifier is queued for removal only when there was one.
                removeFileNames.Add(oldFileName);
                return;
            }
        }

        /// <summary>
        /// Every node named wall is repointed and its old identifier queued for removal; nodes
        /// without a name are skipped, and the identifiers of all other named nodes are kept as in
        /// use.
        /// </summary>
        private static void MakeImageBoard_Image_EditXML_Terrain(XmlDocument xmlDoc, string imgFileName, ref List<string> removeFileNames)
        {
            XmlNodeList prototypeNodeList = xmlDoc.SelectNodes("/terrain/data[@name='terrain']/data[@name='image']/data[@type='image']");
            List<string> usingFiles = new List<string>();
            foreach (XmlNode nd in prototypeNodeList)
            {
                XmlNode attrNode = nd.Attributes.GetNamedItem("name");
                if (attrNode == null)
                {
                    continue;
                }

                string oldFileName = nd.InnerText;

                if (attrNode.Value.ToLower() != "wall".ToLower())
                {
                    if(!string.IsNullOrEmpty(oldFileName))
                    {
                        usingFiles.Add(oldFileName);
                    }
                    continue;
                }
                
                // 更新対象の画像
                nd.InnerText = Path.GetFileNameWithoutExtension(imgFileName);

                if(string.IsNullOrEmpty(oldFileName))
                {
                    // すでに対象は設定済みなので、画像がなかった＝画像を新規で貼り付けた時
                    continue;
                }

                // 不要になる画像を記録
                removeFileNames.Add(oldFileName);

            }

            // 背面などで使用されている画像名があれば用済みの画像名から削除する
            foreach(string fileName in usingFiles)
            {
                // An image still used elsewhere is spared: when wall and another node both hold
                // abc, the removal list gets abc once and this pass takes it back out, so the
                // entry survives. One occurrence is removed per use.
                int i = removeFileNames.IndexOf(fileName);
                if(i >= 0)
                {
                    removeFileNames.RemoveAt(i);
                }
            }

        }

    }
}
