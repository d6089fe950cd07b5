/*
 * Lists the four HTTP verbs NormeLorBaseService can dispatch, numbered 1 to 4. The member names
 * matter beyond display, because the base service upper-cases the value's ToString() as the signed
 * verb, e.g. Patch becomes PATCH.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace NormeLor.Service.Plugin.Interface.Model
{
    public enum HttpMethodStatus
    {
        /// <summary>
        /// 操作
        /// </summary>
        [Description("Post")]
        [Display(Description = "Post", Name = "Post")]
        Post = 1,

        /// <summary>
        /// 读
        /// </summary>
        [Description("Get")]
        [Display(Description = "Get", Name = "Get")]
        Get = 2,

        /// <summary>
        /// 写
        /// </summary>
        [Description("Patch")]
        [Display(Description = "Patch", Name = "Patch")]
        Patch = 3,

        /// <summary>
        /// Delete
        /// </summary>
        [Description("Delete")]
        [Display(Description = "Delete", Name = "Delete")]
        Delete = 4,
    }
}
