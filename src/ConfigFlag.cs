using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Core
{
    /// <summary>
    /// Each value is a distinct power of two, so the settings combine into one integer bitmask and
    /// are tested with &amp;; for example Close | ErrorLog gives 5.
    /// </summary>
    public enum ConfigFlag 
    {
        /// <summary>
        /// 情况标志位，从SQL中取回的标志位数据
        /// </summary>
        Close = 1,
        /// <summary>
        /// 屏蔽标志位，从SQL中取回的标志位数据
        /// </summary>
        Deny = 2,
        /// <summary>
        /// 应用程序错误日志标志位，从SQL中取回的标志位数据
        /// </summary>
        ErrorLog = 4,
        /// <summary>
        /// 应用程序错误邮件通知标志位，从SQL中取回的标志位数据
        /// </summary>
        ErrorEmail = 8,
        /// <summary>
        /// 允许评论标志位，从SQL中取回的标志位数据
        /// </summary>
        Comment = 16,
        /// <summary>
        /// 发送错误邮件给网站管理员的标志位
        /// </summary>
        EmailAdmin = 32,
        /// <summary>
        /// 通知会员被评论的标志位
        /// </summary>
        CommentEmailNotify = 64
    }
}
