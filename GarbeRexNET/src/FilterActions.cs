using System.Web;

namespace GarbeRex.NET {
    /// <summary>
    /// Chooses what a size filter does on overflow: throw, or discard the data silently.
    /// </summary>
    public enum FilterAction {
        /// <summary>
        /// 오류메시지와 함께 중단되며, 별도의 오류처리를 하지 않은 경우 Post 전체가 오류 처리 된다.
        /// </summary>
        Error,

        /// <summary>
        /// Flushing only. 작업이 중단되어도 오류를 발생시키지 않고 진행한다. 파일을 OS에 저장하지 않을 뿐 무시한다.
        /// </summary>
        Flushing
    }
    /// <summary>
    /// Per-file filter state, set again on each SetFileStream call.
    /// </summary>
    internal enum FilterActionStatus {
        /// <summary>
        /// 셋팅된 바가 없어 필터를 구동시키지 않음.
        /// </summary>
        NoAction = 0,
        /// <summary>
        /// 쓰기 과정 중 매번 확인
        /// </summary>
        Checking = 1,
        /// <summary>
        /// 이미 필터링되어 파일처리를 하지 않음.
        /// </summary>
        Filtered = 2
    }
}
