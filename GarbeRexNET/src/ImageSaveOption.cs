using System.Drawing.Imaging;

namespace GarbeRex.NET
{
	/// <summary>
	/// 이미지 저장 시 필요한 각종 옵션을 나타내기 위한 클레스입니다.
	/// </summary>
	public class ImageSaveOption
	{
		/// <summary>
		/// <see cref="GarbeRex.NET.ImageSaveOption"/> 개체를 초기화 합니다.
		/// </summary>
		public ImageSaveOption()
			: this(85, ImageFormat.Jpeg, false)
		{
		}

		/// <summary>
		/// <see cref="GarbeRex.NET.ImageSaveOption"/> 개체를 초기화 합니다.
		/// </summary>
		/// <param name="quality">JPEG 저장 시 화질 옵션입니다.</param>
		/// <param name="format">저장할 포맷 옵션입니다.(jpg, png, gif, bmp)</param>
		/// <param name="overwrite">기존 원본 파일을 덮어씌울 것인지를 지정합니다.</param>
		public ImageSaveOption(uint quality, ImageFormat format, bool overwrite)
		{
			// quality applies only to JPEG output; the default constructor gives 85, JPEG and no
			// overwrite.
			this.Quality = quality;
			this.OutputFormat = format;
			this.IsOverwrite = overwrite;
		}

		/// <summary>
		/// JPEG 저장 시 화질 옵션을 가져오거나 설정합니다.
		/// </summary>
		public uint Quality { get; set; }

		/// <summary>
		/// 저장할 포맷 옵션을 가져오거나 설정합니다.(jpg, png, gif, bmp)
		/// </summary>
		public ImageFormat OutputFormat { get; set; }

		/// <summary>
		/// 파일 저장 옵션 중 겹침확인에 대한 동작옵션을 가져오거나 설정합니다.
		/// </summary>
		public bool IsOverwrite { get; set; }
	}
}
