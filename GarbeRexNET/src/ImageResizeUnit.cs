namespace GarbeRex.NET {
    /// <summary>
    /// Chooses whether resize values are read as pixels or as a percentage of the original size.
    /// </summary>
    public enum ImageResizeUnit {
        /// <summary>
        /// 픽셀단위로 지정한다.
        /// </summary>
        Pixel = 0,
        /// <summary>
        /// 원본 크기에 대한 비율로 지정한다.
        /// </summary>
        Percentage = 1
    }
}
