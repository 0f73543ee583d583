/*
 * Attaches an operation name and a description to a method. AttributeUsage allows it only on
 * methods and, through the default AllowMultiple, once per method. Both values are set in the
 * constructor and exposed read-only.
 */
using System;

namespace Core.Security
{
    /// <summary>
    /// 标记需要权限检查的方法:Name 为操作名,Description 为操作描述。
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MethodAttribute : Attribute
    {
        private string name;
        private string description;

        public MethodAttribute(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        /// <summary>
        /// 操作名
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// 操作描述
        /// </summary>
        public string Description
        {
            get { return description; }
        }
    }
}
