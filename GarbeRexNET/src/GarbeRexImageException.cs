using System;
using System.Xml.Serialization;

namespace GarbeRex.NET
{
    /// <summary>
    /// 画像に関する例外
    /// </summary>
    [Serializable]
    public class GarbeRexImageException : GarbeRexException
    {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public GarbeRexImageException()
            : base()
        {
        }

        /// <summary>
        /// エラーメッセージを指定して、インスタンスを初期化します。
        /// </summary>
        /// <param name="msg">エラー メッセージ</param>
        public GarbeRexImageException(string msg)
            : base(msg)
        {
        }

        /// <summary>
        /// エラーメッセージと、この例外の原因となった内部例外への参照を指定して、
        /// インスタンスを初期化します。
        /// </summary>
        /// <param name="msg">エラー メッセージ</param>
        /// <param name="innerException">内部例外</param>
        public GarbeRexImageException(string msg, Exception innerException)
            : base(msg, innerException)
        {
        }


        /// <summary>
        /// エラー メッセージを取得します。
        /// </summary>
        public override string Message
        {
            // Rebuilt on every read, so the header reflects the current GARTEFENUtil values.
            get
            {
                // On Windows this is "\r\n".
                string sNewLine = System.Environment.NewLine;
                string sLanguageMsg = "";

                // Yields three parts joined by the platform newline: "PRODUCT = " plus the product
                // name, "VERSION = " plus the version, then the body text. {0} is reused as the
                // separator between them.
                return string.Format("PRODUCT = {1}{0}VERSION = {2}{0}{3}",
                        sNewLine,
                        GARTEFENUtil.ProductName + sLanguageMsg,
                        GARTEFENUtil.ProductVersion,
                        BaseBodyMessage);
            }
        }
    }
}
