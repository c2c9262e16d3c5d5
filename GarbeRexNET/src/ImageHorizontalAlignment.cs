namespace GarbeRex.NET {
    /// <summary>
    /// Horizontal placement inside the target area.
    /// </summary>
    public enum ImageHorizontalAlignment {
        /// <summary>
        /// 왼쪽으로 정렬.
        /// </summary>
        Left = 0,
        /// <summary>
        /// 가로 방향 중앙으로 정렬.
        /// </summary>
        Center = 1,
        /// <summary>
        /// 오른쪽으로 정렬.
        /// </summary>
        Right = 2
    }
}
