namespace GarbeRex.NET {
    // 파일서명에 대한 처리방식.
    public enum FileSignatureMethod {
        /// <summary>
        /// 파일서명 체크를 하지 않는다.
        /// </summary>
        NoChecking,
        /// <summary>
        /// 파일서명 파일이 없는 경우 이를 허용하지 않는다.
        /// </summary>
        AbsenceNotAllow,
        /// <summary>
        /// 파일서명 파일이 없거나, 비교해서 일치하는 경우 이를 허용한다.
        /// </summary>
        AbsenceOrSame,
    }

    // 파일서명 확인결과
    public enum FileSignatureResult {
        /// <summary>
        /// 파일서명 파일이 없다.
        /// </summary>
        Absence = 0,
        /// <summary>
        /// 파일서명 파일이 있으며, 동일한 서명을 갖는다.
        /// </summary>
        Same = 1,
        /// <summary>
        /// 파일서명 파일이 있으나, 서명이 다르다.
        /// </summary>
        Different = 2,
    }
}
