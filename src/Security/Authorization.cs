/*
 * Reads and edits ASP.NET location authorization rules in a configuration XML file that the
 * constructor loads once. Every query runs an absolute XPath under configuration/location[@path]
 * and matches allow elements by their exact roles value, with Literal quoting each value into the
 * expression. AuthorizationForRole is the only member that changes the in-memory document, and it
 * writes the document back to the same file. IsAuthorizationForCurrentUser joins these checks to
 * the login state from User and the role list from Role.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;

namespace Core.Security
{
    /// <summary>
    /// 进行授权操作。
    /// </summary>
    public class Authorization
    {
        /// <summary>
        /// Loaded once and kept for every later query, so changes made to the file after
        /// construction are not seen.
        /// </summary>
        private XmlDocument xml;

        /// <summary>
        /// Kept so that AuthorizationForRole can save back to the file the document was loaded
        /// from.
        /// </summary>
        private string xFilePath;

        /// <summary>
        /// 进行授权操作。
        /// </summary>
        /// <param name="path">配置文件的路径</param>
        public Authorization(string path)
        {
            xFilePath = path;
            xml = new XmlDocument();
            xml.Load(path);
        }

        /// <summary>
        /// 对角色进行授权。
        /// </summary>
        /// <param name="pathValue">路径，如：~/Domin/Index.aspx</param>
        /// <param name="roleName">角色名</param>
        public void AuthorizationForRole(string pathValue, string roleName)
        {
            // The XPath begins with //, so it searches the whole document, and the ChildNodes[1]
            // context only has to exist: the document needs a second top-level node, such as the
            // root after an XML declaration. The roles test is an exact string match, so allow
            // roles="A,B" does not count as granting A.
            XmlNode roleNode = xml.ChildNodes[1].SelectSingleNode(string.Format("//configuration/location[@path={0}]/system.web/authorization/allow[@roles={1}]", Literal(pathValue), Literal(roleName)));

            // A rule is added only when it is missing, so calling this twice still leaves one
            // allow element. If the location has no authorization element, nothing is created or
            // saved.
            if (roleNode == null)
            {
                XmlNode authorizationNode = xml.ChildNodes[1].SelectSingleNode(string.Format("//configuration/location[@path={0}]/system.web/authorization", Literal(pathValue)));

                if (authorizationNode != null)
                {
                    XmlElement elm = xml.CreateElement("allow");
                    elm.SetAttribute("roles", roleName);

                    authorizationNode.AppendChild(elm);

                    // The file is rewritten only when an element was appended.
                    xml.Save(xFilePath);
                }
            }
        }

        public IList<string> GetPath()
        {
            IList<string> path = new List<string>();

            XmlNodeList pathNodes = xml.ChildNodes[1].SelectNodes("//configuration/location");

            foreach (XmlNode pathNode in pathNodes)
            {
                // Every location element needs a path attribute, because a missing one leaves
                // Attributes["path"] null and the loop fails.
                path.Add(pathNode.Attributes["path"].Value);
            }

            return path;
        }

        public IList<string> GetRoles(string pathValue)
        {
            IList<string> roles = new List<string>();

            XmlNodeList roleNodes = xml.ChildNodes[1].SelectNodes(string.Format("//configuration/location[@path={0}]/system.web/authorization/allow", Literal(pathValue)));

            foreach (XmlNode roleNode in roleNodes)
            {
                // Values come back unsplit, so a roles list such as "A,B" is one entry. Allow
                // elements without a roles attribute fail here.
                roles.Add(roleNode.Attributes["roles"].Value);
            }

            return roles;
        }

        /// <summary>
        /// 判断是否授权。
        /// </summary>
        /// <param name="pathValue">路径，如：~/Domin/Index.aspx</param>
        /// <param name="roleName">角色名</param>
        public bool IsAuthorization(string pathValue, string roleName)
        {
            XmlNode authorizationNode = xml.ChildNodes[1].SelectSingleNode(string.Format("//configuration/location[@path={0}]/system.web/authorization/allow[@roles={1}]", Literal(pathValue), Literal(roleName)));

            return authorizationNode == null ? false : true;
        }

        /// <summary>
        /// 判断是否授权。
        /// </summary>
        /// <param name="pathValue">路径，如：~/Domin/Index.aspx</param>
        public bool IsAuthorizationForAnonymous(string pathValue)
        {
            // Anonymous access counts as allowed unless a deny users='*' rule exists for the path.
            // Other deny entries are not examined, and a path with no location returns true.
            XmlNode authorizationNode = xml.ChildNodes[1].SelectSingleNode(string.Format("//configuration/location[@path={0}]/system.web/authorization/deny[@users='*']", Literal(pathValue)));

            return authorizationNode == null ? true : false;
        }

        /// <summary>
        /// 把值写成 XPath 字符串：含单引号时用双引号括起，两种引号都含时用 concat 拼接。
        /// </summary>
        /// <param name="value">路径或角色名</param>
        private static string Literal(string value)
        {
            // Example: O'Neil has a single quote but no double quote, so it becomes "O'Neil". The
            // value a'b"c has both, so it becomes concat('a',"'",'b"c'), with each ' emitted as a
            // double-quoted piece. A null value fails at Contains.
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }


        public bool IsAuthorizationForCurrentUser(string pathValue)
        {
            // Anonymous visitors get the deny-rule check. A logged-in user is allowed if any of
            // their roles has a matching allow entry, and a user with no roles gets false.
            if (!User.IsLogin)
            {
                return this.IsAuthorizationForAnonymous(pathValue);
            }
            else
            {
                foreach (Role role in Role.GetRolesForUser())
                {
                    if (this.IsAuthorization(pathValue, role.RoleName))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
