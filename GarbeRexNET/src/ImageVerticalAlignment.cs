namespace GarbeRex.NET {
    /// <summary>
    /// Vertical placement inside the target area.
    /// </summary>
    public enum ImageVerticalAlignment {
        /// <summary>
        /// 상단 정렬.
        /// </summary>
        Top = 0,
        /// <summary>
        /// 세로 중앙 정렬.
        /// </summary>
        Middle = 1,
        /// <summary>
        /// 하단 정렬.
        /// </summary>
        Bottom = 2
    }
}
