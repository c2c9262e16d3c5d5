namespace GarbeRex.NET {
    /// <summary>
    /// How a resized image is fitted into the target width and height.
    /// </summary>
    public enum ImageFitOption {
        /// <summary>
        /// 축소/확대 결과가 원본 이미지 종표와 다르더라도 고정된 크기(가로x세로)로 처리.
        /// </summary>
        Uniform = 0,
        /// <summary>
        /// 축소/확대 결과가 원본 이미지 종표와 다르더라도 고정된 크기(가로x세로)로 처리. CropMarign, CropBackground 지정 안 됨.
        /// </summary>
        UniformToFit = 1,
        /// <summary>
        /// 축소/확대 결과가 원본 이미지 종표와 다른 경우 고정된 크기(가로x세로) 내에 채우되 늘리지 않고, 남는 부분은 cropMargin 만큼의 여백을 준다.
        /// </summary>
        UniformToFill = 2
    }
}
