using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

using GarbeRex.NET;

namespace GarbeRex.NET
{
    public static class ImageProc
    {
        /// <summary> 이미지 파일로부터 로딩 </summary>
        /// <param name="sourcePath">로딩할 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <returns>로딩된 이미지</returns>
        public static Image GetImage(string sourcePath)
        {
            // A site-relative path is mapped through the current request with Server.MapPath. This
            // needs HttpContext.Current, so it only works inside a request. Any other path is used
            // as a physical path.
            return GetImage(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath));
        }

        /// <summary> 이미지 파일로부터 로딩 </summary>
        /// <param name="source">로딩할 파일</param>
        /// <returns>로딩된 이미지</returns>
        public static Image GetImage(FileInfo source)
        {
            try
            {
                Image img = null;
                // An image reads from its stream for as long as it lives, so it is decoded from a
                // copy of the file in memory: the stream lives with the image and the file is not
                // held open.
                img = Image.FromStream(new MemoryStream(File.ReadAllBytes(source.FullName)));
                return img;
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetImage]", ex);
            }
        }

        /// <summary> 이미지 복사 생성 </summary>
        /// <param name="source">복사할 원본 이미지</param>
        /// <returns>복사된 이미지</returns>
        public static Image GetImage(Image source)
        {
            try
            {
                // The Bitmap constructor makes an independent copy. Other methods rely on this
                // copy to hand back an image that outlives a source image they dispose.
                return new Bitmap(source);
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetImage]", ex);
            }
        }

        /// <summary> 이미지의 메타데이터 질의 </summary>
        /// <param name="imgSource">메타데이터를 질의할 이미지</param>
        /// <returns>이미지의 메타 데이터 모음</returns>
        public static Metadata GetMetadata(Image imgSource)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetMetadata] The imgSource parameter is null.");

            return ImageMetaData.GetMetadataFromImage(imgSource);
        }

        /// <summary> 이미지 파일의 메타데이터 질의 </summary>
        /// <param name="source">메타데이터를 질의할 이미지 파일</param>
        /// <returns>이미지 파일의 메타 데이터 모음</returns>
        public static Metadata GetMetadata(FileInfo source)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetMetadata] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetMetadata] The source image("
                    + source.FullName + ") does not exist.");

            try
            {
                // The image is decoded and then disposed inside the using block, so whatever
                // GetMetadata returns must not depend on the image after this point. It is decoded
                // by file name: libgdiplus reads the property items of a file only that way.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(source.FullName))
                {
                    return GetMetadata(img);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetMetadata]", ex);
            }
        }

        /// <summary> 이미지 파일의 메타데이터 질의 </summary>
        /// <param name="sourcePath">메타데이터를 질의할 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <returns>이미지 파일의 메타 데이터 모음</returns>
        public static Metadata GetMetadata(string sourcePath)
        {
            return GetMetadata(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath));
        }

        /// <summary> 이미지의 포맷 변환하여 저장 - 설정값 적용 </summary>
        /// <param name="imgSource">저장할 소스 이미지</param>
        /// <param name="target">저장하려는 대상 파일</param>
        /// <param name="option">저장 옵션</param> 
        /// <returns>저장된 이미지의 확장자 포함 파일이름</returns>
        public static string SaveImage(Image imgSource, FileInfo target, ImageSaveOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.SaveImage] The imgSource parameter is null.");
            if (target == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.SaveImage] The target parameter is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.SaveImage] The option parameter is null.");
            if (option.OutputFormat == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.SaveImage] The OutputFormat parameter is null.");

            try
            {
                // The returned file name comes from ImageFormatConverter. It is given the
                // requested format, quality and overwrite flag exactly as set in option.
                return ImageFormatConverter.SaveAsFormat(imgSource, target,
                    option.OutputFormat, option.Quality, option.IsOverwrite);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.SaveImage]", ex);
            }
        }

        /// <summary> 이미지의 포맷 변환하여 저장 - 설정값 적용 </summary>
        /// <param name="imgSource">저장할 소스 이미지</param>
        /// <param name="targetPath">저장하려는 대상 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="option">저장 옵션</param> 
        /// <returns>저장된 이미지의 확장자 포함 파일이름</returns>
        public static string SaveImage(Image imgSource, string targetPath, ImageSaveOption option)
        {
            FileInfo targetFileInfo = GARTEFENUtil.GetFileInfoFromString(targetPath);
            return SaveImage(imgSource, targetFileInfo, option);

        }

        /// <summary> 원본 이미지 파일을 변환하여 대상 파일로 저장 - 설정값 적용</summary>
        /// <param name="source">원본 이미지 파일</param>
        /// <param name="target">변환 대상 파일</param>
        /// <param name="option">저장 설정</param>
        /// <returns>저장된 이미지의 확장자 포함 파일 이름</returns>
        public static string ConvertImage(FileInfo source, FileInfo target, ImageSaveOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.ConvertImage] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.ConvertImage] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                // The source is disposed when this block ends, but by then the file has already
                // been written, so nothing that is returned depends on the source.
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return SaveImage(img, target, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.ConvertImage]", ex);
            }
        }

        /// <summary> 원본 이미지 파일을 변환하여 대상 파일로 저장 - 설정값 적용</summary>
        /// <param name="sourcePath">원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="targetPath">변환 대상 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="option">저장 설정</param>
        /// <returns>저장된 이미지의 확장자 포함 파일 이름</returns>
        public static string ConvertImage(string sourcePath, string targetPath, ImageSaveOption option)
        {
            FileInfo srcFileInfo = new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath);
            FileInfo targetFileInfo = GARTEFENUtil.GetFileInfoFromString(targetPath);

            return ConvertImage(srcFileInfo, targetFileInfo, option);
        }

        /// <summary> 이미지 합성하기 - 설정값 적용 </summary>
        /// <param name="imgSource">(배경 이미지) 기본으로 합성될 소스 이미지</param>
        /// <param name="imgTarget">(오버레이 이미지) 합성에 관여할 대상 이미지</param>
        /// <param name="option">합성옵션</param>
        /// <returns>합성된 이미지</returns>
        public static Image Overlay(Image imgSource, Image imgTarget, OverlayOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The imgSource parameter is null.");
            if (imgTarget == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The imgTarget parameter is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The option parameter is null.");
            // Opacity is a fraction from 0 to 1 inclusive. For example 0.5 is accepted, while 50
            // is rejected here before any drawing happens.
            if (option.Opacity < 0 || option.Opacity > 1)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Overlay]" +
                       " The overlay opacity({0}) should be 0 ~ 1.0f.", option.Opacity));

            try
            {
                return ImageBlender.BlendLayer(imgSource, imgTarget, new Point(option.X, option.Y), option.Opacity);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay]", ex);
            }
        }

        /// <summary> 이미지 합성하기 - 설정값 적용 </summary>
        /// <param name="source">(배경 이미지) 기본으로 합성될 소스 이미지 파일</param>
        /// <param name="target">(오버레이 이미지) 합성에 관여할 대상 이미지 파일</param>
        /// <param name="option">합성옵션</param>
        /// <returns>합성된 이미지</returns>
        public static Image Overlay(FileInfo source, FileInfo target, OverlayOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The source parameter is null.");
            if (target == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The target parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The source image("
                    + source.FullName + ") does not exist.");
            if (!target.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The target image("
                    + target.FullName + ") does not exist.");

            try
            {
                // Both files stay open, and both images stay alive, until the blend has produced
                // its new image. The result must therefore not refer to either source after they
                // are disposed.
                using (FileStream fsSource = File.Open(source.FullName, FileMode.Open))
                using (FileStream fsTarget = File.Open(target.FullName, FileMode.Open))
                using (System.Drawing.Image imgSource = System.Drawing.Image.FromStream(fsSource))
                using (System.Drawing.Image imgTarget = System.Drawing.Image.FromStream(fsTarget))
                {
                    return Overlay(imgSource, imgTarget, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay]", ex);
            }
        }

        /// <summary> 이미지 합성하기 - 설정값 적용 </summary>
        /// <param name="sourcePath">(배경 이미지) 기본으로 합성될 소스 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="targetPath">(오버레이 이미지) 합성에 관여할 대상 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="option">합성옵션</param>
        /// <returns>합성된 이미지</returns>
        public static Image Overlay(string sourcePath, string targetPath, OverlayOption option)
        {
            FileInfo srcFileInfo = new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath);
            FileInfo targetFileInfo = new FileInfo((GARTEFENUtil.IsWebSubPath(targetPath))
                ? HttpContext.Current.Server.MapPath(targetPath) : targetPath);

            return Overlay(srcFileInfo, targetFileInfo, option);
        }

        /// <summary> 텍스트 이미지 이미지 합성 - 설정값 적용 </summary>
        /// <param name="imgSource">(배경) 이미지</param>
        /// <param name="text">인쇄될 text</param>
        /// <param name="font">인쇄될 폰트</param>
        /// <param name="fontColor">인쇄될 자체의 색깔</param>
        /// <param name="option">인쇄 옵션</param>
        /// <returns>text이 합성된 이미지</returns>
        public static Image Overlay(Image imgSource, string text, Font font, Color fontColor, OverlayOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The imgSource parameter is null.");
            // Text that is empty or only whitespace is rejected, because it would draw nothing.
            if (string.IsNullOrWhiteSpace(text))
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The text is null or empty.");
            if (font == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The font is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The option parameter is null.");
            if (option.Opacity < 0 || option.Opacity > 1)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Overlay]" +
                    " The overlay opacity({0}) should be 0 ~ 1.0f.", option.Opacity));

            try
            {
                return ImageBlender.BlendLayer(imgSource, text, font, fontColor, 
                    new Point(option.X, option.Y), option.Opacity);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay]", ex);
            }
        }

        /// <summary> 텍스트 이미지 이미지 합성 - 설정값 적용 </summary>
        /// <param name="source">(배경) 이미지 파일</param>
        /// <param name="text">인쇄될 텍스트</param>
        /// <param name="font">인쇄될 폰트</param>
        /// <param name="fontColor">인쇄될 자체의 색()</param>
        /// <param name="option">인쇄 옵션</param>
        /// <returns>text 오버레이된 이미지</returns>
        public static Image Overlay(FileInfo source, string text, Font font, Color fontColor, OverlayOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The source is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Overlay(img, text, font, fontColor, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Overlay]", ex);
            }
        }

        /// <summary> 텍스트 이미지 이미지 합성 - 설정값 적용 </summary>
        /// <param name="sourcePath">(배경) 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="text">인쇄될 텍스트</param>
        /// <param name="font">인쇄될 폰트</param>
        /// <param name="fontColor">인쇄될 자체의 색깔</param>
        /// <param name="option">인쇄 옵션</param>
        /// <returns>인쇄된 텍스를 오버레이한 이미지</returns>
        public static Image Overlay(string sourcePath, string text, Font font, Color fontColor, OverlayOption option)
        {
            return Overlay(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath),
                text, font, fontColor, option);
        }

        /// <summary> 이미지 이미지 반복합성 - 설정값 적용 </summary>
        /// <param name="imgSource">(배경) 이미지</param>
        /// <param name="imgPattern">합성될 패턴 이미지</param>
        /// <param name="option">패턴 옵션</param>
        /// <returns>패턴이 합성된 이미지</returns>
        public static Image Pattern(Image imgSource, Image imgPattern, PatternOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The imgSource parameter is null.");
            if (imgPattern == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The imgPattern parameter is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The option parameter is null.");
            // For image patterns the threshold must be greater than 0 and at most 1. For example
            // 0.25 is accepted, but 0 and 1.5 are rejected.
            if (option.Threshold <= 0 || option.Threshold > 1.0f)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Pattern]" +
                   " The pattern threshold({0}) should be 0(over) ~ 1.0f.", option.Threshold));
            if (option.Opacity < 0 || option.Opacity > 1)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Pattern]" +
                    " The pattern opacity({0}) should be 0 ~ 1.0f.", option.Opacity));
            
            try
            {
                return ImageBlender.BlendPattern(imgSource, imgPattern, option.Threshold, option.Opacity);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern]", ex);
            }
        }

        /// <summary> 이미지 이미지 반복합성 - 설정값 적용 </summary>
        /// <param name="source">(배경) 이미지 파일</param>
        /// <param name="pattern">합성될 패턴 이미지 파일</param>
        /// <param name="option">패턴 옵션</param>
        /// <returns>패턴이 합성된 이미지</returns>
        public static Image Pattern(FileInfo source, FileInfo pattern, PatternOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The source parameter is null.");
            if (pattern == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The pattern parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The source image("
                    + source.FullName + ") does not exist.");
            if (!pattern.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The pattern image("
                    + pattern.FullName + ") does not exist.");

            try
            {
                using (FileStream fsSource = File.Open(source.FullName, FileMode.Open))
                using (FileStream fsPattern = File.Open(pattern.FullName, FileMode.Open))
                using (System.Drawing.Image imgSource = System.Drawing.Image.FromStream(fsSource))
                using (System.Drawing.Image imgPattern = System.Drawing.Image.FromStream(fsPattern))
                {
                    return Pattern(imgSource, imgPattern, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern]", ex);
            }
        }

        /// <summary> 이미지 이미지 반복합성 - 설정값 적용 </summary>
        /// <param name="sourcePath">(배경) 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="patternPath">합성될 패턴 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="option">패턴 옵션</param>
        /// <returns>패턴이 합성된 이미지</returns>
        public static Image Pattern(string sourcePath, string patternPath, PatternOption option)
        {
            FileInfo srcFileInfo = new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath);
            FileInfo patternFileInfo = new FileInfo((GARTEFENUtil.IsWebSubPath(patternPath))
                ? HttpContext.Current.Server.MapPath(patternPath) : patternPath);

            return Pattern(srcFileInfo, patternFileInfo, option);
        }

        /// <summary> 텍스트 이미지 반복합성 - 설정값 적용 </summary>
        /// <param name="imgSource">(배경) 이미지</param>
        /// <param name="text">인쇄될 텍스트</param>
        /// <param name="font">인쇄될 폰트</param>
        /// <param name="fontColor">인쇄될 자체의 색깔</param>
        /// <param name="option">인쇄 옵션</param>
        /// <returns>텍스트가 합성된 이미지</returns>
        public static Image Pattern(Image imgSource, string text, Font font, Color fontColor, PatternOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The imgSource parameter is null.");
            if (string.IsNullOrWhiteSpace(text))
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The text is null or empty.");
            if (font == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The font is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The option parameter is null.");
            // For text patterns the threshold uses a different range, 1 to 10 inclusive. A value
            // valid for image patterns, such as 0.5, fails here.
            if (option.Threshold < 1.0f || option.Threshold > 10.0f)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Pattern]" +
                   " The pattern threshold({0}) should be 1 ~ 10.0f.", option.Threshold));
            if (option.Opacity < 0 || option.Opacity > 1)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Pattern]" +
                    " The pattern opacity({0}) should be 0 ~ 1.0f.", option.Opacity));

            try
            {
                return ImageBlender.BlendPattern(imgSource, text, font, fontColor, option.Threshold, option.Opacity);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern]", ex);
            }
        }

        /// <summary> 텍스트 이미지 반복합성 - 설정값 적용 </summary>
        /// <param name="source">(배경) 이미지 파일</param>
        /// <param name="text">인쇄될 텍스트</param>
        /// <param name="font">인쇄될 폰트</param>
        /// <param name="fontColor">인쇄될 자체의 색깔</param>
        /// <param name="option">인쇄 옵션</param>
        /// <returns>텍스트가 합성된 이미지</returns>
        public static Image Pattern(FileInfo source, string text, Font font, Color fontColor, PatternOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Pattern(img, text, font, fontColor, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Pattern]", ex);
            }
        }

        /// <summary> 텍스트 이미지 반복합성 - 설정값 적용 </summary>
        /// <param name="sourcePath">(배경) 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="text">인쇄될 텍스트</param>
        /// <param name="font">인쇄될 폰트</param>
        /// <param name="fontColor">인쇄될 자체의 색깔</param>
        /// <param name="option">인쇄 옵션</param>
        /// <returns>텍스트가 합성된 이미지</returns>
        public static Image Pattern(string sourcePath, string text, Font font, Color fontColor, PatternOption option)
        {
            return Pattern(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), 
                text, font, fontColor, option);
        }

        /// <summary> 이미지 크기 조정 - 설정값 적용 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="option">크기조절 옵션</param>
        /// <returns>크기 조절된 이미지</returns>
        public static Image Resize(Image imgSource, ResizingOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Resize] The imgSource parameter is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Resize] The option parameter is null.");
            // Zero is allowed for width and height. Only negative sizes are rejected. What a zero
            // size means is up to ImageTransformation.Resize, which receives it together with Unit
            // and PreserveAspectRatio.
            if (option.Width < 0)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Resize] The width({0})"
                       + " of resizing should be bigger than zero or equal to zero.", option.Width));
            if (option.Height < 0)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Resize] The height({0})"
                       + " of resizing should be bigger than zero or equal to zero.", option.Height));
            
            try
            {
                return ImageTransformation.Resize(imgSource, 
                    new Size(option.Width, option.Height), option.Unit, 
                    option.PreserveAspectRatio, option.UseAntialiasing);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Resize]", ex);
            }
        }

        /// <summary> 이미지 크기 조정 - 설정값 적용 </summary>
        /// <param name="source">이미지 파일</param>
        /// <param name="option">크기조절 옵션</param>
        /// <returns>크기 조절된 이미지</returns>
        public static Image Resize(FileInfo source, ResizingOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Resize] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Resize] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Resize(img, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Resize]", ex);
            }
        }

        /// <summary> 이미지 크기 조정 - 설정값 적용 </summary>
        /// <param name="sourcePath">이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="option">크기조절 옵션</param>
        /// <returns>크기 조절된 이미지</returns>
        public static Image Resize(string sourcePath, ResizingOption option)
        {
            return Resize(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), option);
        }

        /// <summary> 이미지 크기 조정(비율을 유지하며 빈공간은 채우기) - 설정값 적용 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="option">크기조절 옵션</param>
        /// <returns>크기 조절된 이미지</returns>
        public static Image Fit(Image imgSource, FittingOption option)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Fit] The imgSource parameter is null.");
            if (option == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Fit] The option parameter is null.");
            // As with Resize, zero passes this check and only negative sizes are rejected. The
            // fill color and the alignment are passed straight on to ImageTransformation.Fit.
            if (option.Width < 0)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Fit] The width({0})"
                       + " of fitting should be bigger than zero or equal to zero.", option.Width));
            if (option.Height < 0)
                throw new GarbeRexImageException(string.Format("[DEXTNET.ImageProc.Fit] The height({0})"
                       + " of fitting should be bigger than zero or equal to zero.", option.Height));
            
            try
            {
                return ImageTransformation.Fit(imgSource, new Size(option.Width, option.Height), option.Fit,
                    option.HorizontalAlign, option.VerticalAlign, option.BackgroundColor, option.UseAntialiasing);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Fit]", ex);
            }
        }

        /// <summary> 이미지 크기 조정(비율을 유지하며 빈공간은 채우기) - 설정값 적용 </summary>
        /// <param name="source">이미지 파일</param>
        /// <param name="option">크기조절 옵션</param>
        /// <returns>크기 조절된 이미지</returns>
        public static Image Fit(FileInfo source, FittingOption option)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Fit] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Fit] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Fit(img, option);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Fit]", ex);
            }
        }

        /// <summary> 이미지 크기 조정(비율을 유지하며 빈공간은 채우기) - 설정값 적용 </summary>
        /// <param name="sourcePath">원본 이미지</param>
        /// <param name="option">크기조절 옵션</param>
        /// <returns>크기 조절된 이미지</returns>
        public static Image Fit(string sourcePath, FittingOption option)
        {
            return Fit(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), option);
        }

        /// <summary> 이미지 회전 - 회전 각도 설정 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="degree">회전할 각도</param>
        /// <param name="backgroundColor">배경 색상</param>
        /// <returns>회전한 이미지</returns>
        public static Image Rotate(Image imgSource, double degree, Color backgroundColor)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate] The imgSource parameter is null.");

            Image imgRotated;
            try
            {
				// Angles that are exact multiples of 90 go through a lossless RotateFlip instead
				// of the general rotation, so no background fill or resampling is applied. For
				// example 450 gives 450 % 90 == 0 and takes this path.
				bool fastFlip = (degree % 90 == 0);
				if(fastFlip)
				{
					RotateFlipType flip = RotateFlipType.RotateNoneFlipNone;
					// C# remainder keeps the sign of the dividend, so negative angles give
					// negative quarters. For example -90 gives -1 and 270 gives 3; both map to
					// Rotate270FlipNone below.
					double quarter = (degree % 360) / 90;
					// Each quarter turn is paired with its negative counterpart: 1 and -3 are the
					// same clockwise turn, 2 and -2 are a half turn, and 3 and -1 are three
					// quarters. Quarter 0 (for example 0, 360 or -720) falls through to no
					// rotation.
					if(quarter == 1 || quarter == -3)
						flip = RotateFlipType.Rotate90FlipNone;
					else if(quarter == 2 || quarter == -2)
						flip = RotateFlipType.Rotate180FlipNone;
					else if(quarter == 3 || quarter == -1)
						flip = RotateFlipType.Rotate270FlipNone;
					else
						flip = RotateFlipType.RotateNoneFlipNone;
					// Even with no rotation a new image comes from ImageTransformation.Flip, so
					// the caller always gets a result separate from the argument it passed in.
					imgRotated = ImageTransformation.Flip(imgSource, flip);
				}
                else
                    imgRotated = ImageTransformation.Rotate(imgSource, degree, backgroundColor);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate]", ex);
            }
            return imgRotated;
        }

        /// <summary> 이미지 회전 - 회전 각도 설정 </summary>
        /// <param name="source">원본 이미지 파일</param>
        /// <param name="degree">회전할 각도</param>
        /// <param name="backgroundColor">배경 색상</param>
        /// <returns>회전한 이미지</returns>
        public static Image Rotate(FileInfo source, double degree, Color backgroundColor)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Rotate(img, degree, backgroundColor);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate]", ex);
            }
        }

        /// <summary> 이미지 회전 - 회전 각도 설정 </summary>
        /// <param name="sourcePath">원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="degree">회전할 각도</param>
        /// <param name="backgroundColor">배경 색상</param>
        /// <returns>회전한 이미지</returns>
        public static Image Rotate(string sourcePath, double degree, Color backgroundColor)
        {
            return Rotate(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), degree, backgroundColor);
        }

        /// <summary> 이미지 회전(자동보정 포함) </summary>
        /// <param name="imgSource">회전할 이미지</param>
        /// <param name="method">회전보정 옵션</param>
        /// <returns>회전보정된 이미지</returns>
        public static Image Rotate(Image imgSource, RotationMethod method)
        {
            // This path has no null check and no exception wrapping of its own. A null imgSource
            // reaches GetMetadata in the Auto case, or ImageTransformation.Flip in the other
            // cases.
            RotateFlipType option = RotateFlipType.RotateNoneFlipNone;
            switch (method)
            {
                case RotationMethod.Auto:
                    Metadata metaDataBase = GetMetadata(imgSource);
                    // The orientation tag is read as raw bytes. When the tag is absent, a plain
                    // copy is returned, so the caller always gets a new image it can dispose
                    // independently of the source.
                    byte[] orientationPropertyValues = metaDataBase.GetTagValue(ImageMetaDataPropertyTagIds.Orientation);
                    if (orientationPropertyValues == null)
                        return GetImage(imgSource);

                    // Only the first two bytes are read, as an unsigned 16-bit value in the
                    // machine's byte order. With values 2 to 8 the switch below chooses the
                    // matching RotateFlip. Value 1, and any value outside 2 to 8, keeps
                    // RotateNoneFlipNone.
                    int orientationValue = BitConverter.ToUInt16(orientationPropertyValues, 0);
                    switch (orientationValue)
                    {
                        // Each case undoes the stored orientation. Mirrored values (2, 4, 5, 7)
                        // use a FlipX variant, and the others use a pure rotation.
                        case 2:
                            option = RotateFlipType.RotateNoneFlipX;
                            break;
                        case 3:
                            option = RotateFlipType.Rotate180FlipNone;
                            break;
                        case 4:
                            option = RotateFlipType.Rotate180FlipX;
                            break;
                        case 5:
                            option = RotateFlipType.Rotate90FlipX;
                            break;
                        case 6:
                            option = RotateFlipType.Rotate90FlipNone;
                            break;
                        case 7:
                            option = RotateFlipType.Rotate270FlipX;
                            break;
                        case 8:
                            option = RotateFlipType.Rotate270FlipNone;
                            break;
                    }
                    break;
                case RotationMethod.CW90:
                    option = RotateFlipType.Rotate90FlipNone;
                    break;
                case RotationMethod.CW180:
                    option = RotateFlipType.Rotate180FlipNone;
                    break;
                case RotationMethod.CCW90:
                    option = RotateFlipType.Rotate270FlipNone;
                    break;
                // CCW180 and CW180 map to the same half turn, because a 180 degree rotation is the
                // same in either direction.
                case RotationMethod.CCW180:
                    option = RotateFlipType.Rotate180FlipNone;
                    break;
            }
            return ImageTransformation.Flip(imgSource, option);
        }

        /// <summary> 이미지 회전(자동보정 포함) </summary>
        /// <param name="source">회전할 이미지 파일</param>
        /// <param name="method">회전보정 옵션</param>
        /// <returns>회전보정된 이미지</returns>
        public static Image Rotate(FileInfo source, RotationMethod method)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                // Decoded by file name, so that libgdiplus reads the Orientation tag too.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(source.FullName))
                {
                    return Rotate(img, method);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Rotate]", ex);
            }
        }

        /// <summary> 이미지 회전(자동보정 포함) </summary>
        /// <param name="sourcePath">회전할 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="method">회전보정 옵션</param>
        /// <returns>회전보정된 이미지</returns>
        public static Image Rotate(string sourcePath, RotationMethod method)
        {
            return Rotate(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), method);
        }

        /// <summary> 이미지 뒤집기 </summary>
        /// <param name="imgSource">뒤집을 이미지</param>
        /// <param name="method">뒤집기 옵션</param>
        /// <returns>뒤집어진 이미지</returns>
        public static Image Flip(Image imgSource, FlipMethod method)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Flip] The imgSource parameter is null.");

            try
            {
                RotateFlipType option = RotateFlipType.RotateNoneFlipNone;
                switch (method)
                {
                    case FlipMethod.X:
                        option = RotateFlipType.RotateNoneFlipX;
                        break;
                    case FlipMethod.Y:
                        // Rotating 180 degrees and then mirroring in X is equal to mirroring in Y.
                        // Likewise Rotate180FlipNone below is equal to mirroring in both axes.
                        option = RotateFlipType.Rotate180FlipX;
                        break;
                    case FlipMethod.XY:
                        option = RotateFlipType.Rotate180FlipNone;
                        break;
                }
                return ImageTransformation.Flip(imgSource, option);
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Flip]", ex);
            }
        }

        /// <summary> 이미지 뒤집기 </summary>
        /// <param name="source">뒤집을 이미지 파일</param>
        /// <param name="method">뒤집기 옵션</param>
        /// <returns>뒤집어진 이미지</returns>
        public static Image Flip(FileInfo source, FlipMethod method)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Flip] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Flip] The source image("
                    + source.FullName + ") does not exist.");

            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Flip(img, method);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Flip]", ex);
            }
        }

        /// <summary> 이미지 뒤집기 </summary>
        /// <param name="sourcePath">뒤집을 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="method">뒤집기 옵션</param>
        /// <returns>뒤집어진 이미지</returns>
        public static Image Flip(string sourcePath, FlipMethod method)
        {
            return Flip(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), method);
        }

        /// <summary> 이미지 자르기 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="x">자를 영역의 상단 모서리 X 좌표</param>
        /// <param name="y">자를 영역의 상단 모서리 Y 좌표</param>
        /// <param name="width">자를 영역의 폭</param>
        /// <param name="height">자를 영역의 높이</param>
        /// <returns>잘린 이미지</returns>
        public static Image Crop(Image imgSource, int x, int y, int width, int height)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Crop] The imgSource parameter is null.");
            
            try
            {
                // The crop rectangle is not checked here. A negative size, or a rectangle outside
                // the image, is left to ImageTransformation.Crop, and any error from it is wrapped
                // below.
                return ImageTransformation.Crop(imgSource, new Rectangle(x, y, width, height));
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Crop]", ex);
            }
        }

        /// <summary> 이미지 자르기 </summary>
        /// <param name="source">원본 이미지 파일</param>
        /// <param name="x">자를 영역의 상단 모서리 X 좌표</param>
        /// <param name="y">자를 영역의 상단 모서리 Y 좌표</param>
        /// <param name="width">자를 영역의 폭</param>
        /// <param name="height">자를 영역의 높이</param>
        /// <returns>잘린 이미지</returns>
        public static Image Crop(FileInfo source, int x, int y, int width, int height)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Crop] The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Crop] The source image("
                    + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return Crop(img, x, y, width, height);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.Crop]", ex);
            }
        }

        /// <summary> 이미지 자르기 </summary>
        /// <param name="sourcePath">원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="x">자를 영역의 상단 모서리 X 좌표</param>
        /// <param name="y">자를 영역의 상단 모서리 Y 좌표</param>
        /// <param name="width">자를 영역의 폭</param>
        /// <param name="height">자를 영역의 높이</param>
        /// <returns>잘린 이미지</returns>
        public static Image Crop(string sourcePath, int x, int y, int width, int height)
        {
            return Crop(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), x, y, width, height);
        }





        /// <summary> 애니매이션 이미지여부 판정 </summary>
        /// <param name="imgSource">판정할 이미지</param>
        /// <returns>해당 이미지 애니매이션 여부</returns>
        public static bool HasAnimationFrame(Image imgSource)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.HasAnimationFrame]" +
                    " The imgSource parameter is null.");

            // An image counts as animated when its frame dimensions include Time. A multi-page
            // image that has only the Page dimension returns false.
            foreach (Guid guid in imgSource.FrameDimensionsList)
            {
                if (guid.CompareTo(FrameDimension.Time.Guid) == 0)
                    return true;
            }

            return false;
        }

        /// <summary> 애니매이션 이미지여부 판정 </summary>
        /// <param name="source">판정할 이미지 파일</param>
        /// <returns>해당 이미지 애니매이션 여부</returns>
        public static bool HasAnimationFrame(FileInfo source)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.HasAnimationFrame]" +
                    " The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.HasAnimationFrame] The source image("
                    + source.FullName + ") does not exist.");

            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return HasAnimationFrame(img);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.HasAnimationFrame]", ex);
            }
        }

        /// <summary> 애니매이션 이미지여부 판정 </summary>
        /// <param name="sourcePath">판정할 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <returns>해당 이미지 애니매이션 여부</returns>
        public static bool HasAnimationFrame(string sourcePath)
        {
            return HasAnimationFrame(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath));
        }

        /// <summary> 이미지의 프레임수 구함 </summary>
        /// <param name="imgSource">GIF 원본</param>
        /// <returns>GIF의 프레임수</returns>
        public static int GetAnimationFrameCount(Image imgSource)
        {
            if (imgSource == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrameCount]" +
                    " The imgSource parameter is null.");

            // Asking for the Time dimension of an image that does not have it raises an error from
            // GDI+. Call HasAnimationFrame first when the format is unknown.
            return imgSource.GetFrameCount(FrameDimension.Time);
        }

        /// <summary> 이미지의 프레임수 구함 </summary>
        /// <param name="source">GIF 원본 이미지 파일</param>
        /// <returns>GIF의 프레임수</returns>
        public static int GetAnimationFrameCount(FileInfo source)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrameCount]" +
                    " The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrameCount]" +
                    " The source image(" + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return GetAnimationFrameCount(img);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrameCount]", ex);
            }
        }

        /// <summary> 이미지의 프레임수 구함 </summary>
        /// <param name="sourcePath">GIF 원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <returns>GIF의 프레임수</returns>
        public static int GetAnimationFrameCount(string sourcePath)
        {
            return GetAnimationFrameCount(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath));
        }

        /// <summary> 이미지의 특정 프레임을 이미지로 구함 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <returns>해당하는 프레임 이미지</returns>
        public static Image GetAnimationFrame(Image imgSource, int frameIndex)
        {
            // The frame count comes from the Time dimension. A missing or null image is therefore
            // rejected before the index check, and frameIndex must lie in the range 0 to count-1.
            int nFrameCount = GetAnimationFrameCount(imgSource);
            if (frameIndex < 0 || frameIndex >= nFrameCount)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrame]" +
                    " The frameIndex parameter is out of range.");

            // SelectActiveFrame changes which frame the shared Image object shows. It is only
            // called when the frame is not 0, to avoid touching the source when the first frame is
            // requested.
            if (frameIndex != 0)
                imgSource.SelectActiveFrame(FrameDimension.Time, frameIndex);

            // The copy is taken while the chosen frame is active. new Bitmap copies only that
            // frame, which is how a single frame is pulled out.
            System.Drawing.Image imgFrame = GetImage(imgSource);
            // Resetting the source to frame 0 leaves it as callers found it. If GetImage throws,
            // this reset is skipped and the source stays on the selected frame.
            if (frameIndex != 0) // SelectActiveFrame을 했을 경우에는 원본 이미지에 SelectActiveFrame을 원상복구 해 줌.
                imgSource.SelectActiveFrame(FrameDimension.Time, 0);

            return imgFrame;
        }

        /// <summary> 이미지의 특정 프레임을 이미지로 구함 </summary>
        /// <param name="source">원본 이미지 파일</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <returns>해당하는 프레임 이미지</returns>
        public static Image GetAnimationFrame(FileInfo source, int frameIndex)
        {
            if (source == null)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrame]" +
                    " The source parameter is null.");
            if (!source.Exists)
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrame]" +
                    " The source image(" + source.FullName + ") does not exist.");
            
            try
            {
                using (FileStream fs = File.Open(source.FullName, FileMode.Open))
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
                {
                    return GetAnimationFrame(img, frameIndex);
                }
            }
            catch (GarbeRexImageException)
            {
                throw;
            }
            catch (GarbeRexException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new GarbeRexImageException("[DEXTNET.ImageProc.GetAnimationFrame]", ex);
            }
        }

        /// <summary> 이미지의 특정 프레임을 이미지로 구함 </summary>
        /// <param name="sourcePath">원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <returns>해당하는 프레임 이미지</returns>
        public static Image GetAnimationFrame(string sourcePath, int frameIndex)
        {
            return GetAnimationFrame(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), frameIndex);
        }

        /// <summary> 이미지의 특정 프레임을 추출하여 이미지 파일로 저장 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <param name="target">저장할 이미지 파일</param>
        /// <param name="overwrite">기존 파일이 있을 경우 덮어쓰기할 것인지 여부</param>
        /// <returns>저장된 이미지 파일의 확장자 포함 파일이름</returns>
        public static string ExtractAnimationFrame(Image imgSource, int frameIndex, FileInfo target, bool overwrite)
        {
            // The output format is taken from the source's RawFormat, so a frame taken from a GIF
            // is saved as GIF. The quality setting keeps the default value of ImageSaveOption.
            using (Image imgFrame = GetAnimationFrame(imgSource, frameIndex))
            {
                return SaveImage(imgFrame, target, new ImageSaveOption()
                {
                    OutputFormat = imgSource.RawFormat,
                    IsOverwrite = overwrite
                });
            }
        }

        /// <summary> 이미지의 특정 프레임을 추출하여 이미지 파일로 저장 </summary>
        /// <param name="imgSource">원본 이미지</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <param name="targetPath">저장할 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="overwrite">기존 파일이 있을 경우 덮어쓰기할 것인지 여부</param>
        /// <returns>저장된 이미지 파일의 확장자 포함 파일이름</returns>
        public static string ExtractAnimationFrame(Image imgSource, int frameIndex, string targetPath, bool overwrite)
        {
            using (Image imgFrame = GetAnimationFrame(imgSource, frameIndex))
            {
                return SaveImage(imgFrame, targetPath, new ImageSaveOption()
                {
                    OutputFormat = imgSource.RawFormat,
                    IsOverwrite = overwrite
                });
            }
        }

        /// <summary> 이미지의 특정 프레임을 추출하여 이미지 파일로 저장 </summary>
        /// <param name="source">원본 이미지 파일</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <param name="target">저장할 이미지 파일</param>
        /// <param name="overwrite">기존 파일이 있을 경우 덮어쓰기할 것인지 여부</param>
        /// <returns>저장된 이미지 파일의 확장자 포함 파일이름</returns>
        public static string ExtractAnimationFrame(FileInfo source, int frameIndex, 
            FileInfo target, bool overwrite)
        {
            // Unlike the other file overloads, this one has no null or existence check and no
            // exception wrapping. Errors from File.Open or Image.FromStream reach the caller
            // unchanged.
            using (FileStream fs = File.Open(source.FullName, FileMode.Open))
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
            {
                return ExtractAnimationFrame(img, frameIndex, target, overwrite);
            }
        }

        /// <summary> 이미지의 특정 프레임을 추출하여 이미지 파일로 저장 </summary>
        /// <param name="source">원본 이미지 파일</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <param name="targetPath">저장할 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="overwrite">기존 파일이 있을 경우 덮어쓰기할 것인지 여부</param>
        /// <returns>저장된 이미지 파일의 확장자 포함 파일이름</returns>
        public static string ExtractAnimationFrame(FileInfo source, int frameIndex, string targetPath, bool overwrite)
        {
            using (FileStream fs = File.Open(source.FullName, FileMode.Open))
            using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs))
            {
                return ExtractAnimationFrame(img, frameIndex, targetPath, overwrite);
            }
        }

        /// <summary> 이미지의 특정 프레임을 추출하여 이미지 파일로 저장 </summary>
        /// <param name="sourcePath">원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <param name="target">저장할 이미지 파일</param>
        /// <param name="overwrite">기존 파일이 있을 경우 덮어쓰기할 것인지 여부</param>
        /// <returns>저장된 이미지 파일의 확장자 포함 파일이름</returns>
        public static string ExtractAnimationFrame(string sourcePath, int frameIndex, 
            FileInfo target, bool overwrite)
        {
            return ExtractAnimationFrame(new FileInfo((GARTEFENUtil.IsWebSubPath(sourcePath))
                ? HttpContext.Current.Server.MapPath(sourcePath) : sourcePath), frameIndex, target, overwrite);
        }

        /// <summary> 이미지의 특정 프레임을 추출하여 이미지 파일로 저장 </summary>
        /// <param name="sourcePath">원본 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="frameIndex">이미지가 포함하는 프레임 번호(0부터 시작하며 그 이미지가 포함하는 프레임수 보다 작아야함)</param>
        /// <param name="targetPath">저장할 이미지 파일의 파일서버 경로(물리적 또는 웹 경로)</param>
        /// <param name="overwrite">기존 파일이 있을 경우 덮어쓰기할 것인지 여부</param>
        /// <returns>저장된 이미지 파일의 확장자 포함 파일이름</returns>
        public static string ExtractAnimationFrame(string sourcePath, int frameIndex, 
            string targetPath, bool overwrite)
        {
            FileInfo targetFileInfo = new FileInfo((GARTEFENUtil.IsWebSubPath(targetPath))
                ? HttpContext.Current.Server.MapPath(targetPath) : targetPath);
            // The target path is resolved here. The source path is resolved by the
            // string-and-FileInfo overload that this call goes to.
            return ExtractAnimationFrame(sourcePath, frameIndex, targetFileInfo, overwrite);
        }
    }
}
