/*
 * Static helpers that pull one value out of an XML string, check a whitelist record's plate and
 * expiry text, and step a byte-array IP address forward by one. The methods share no state and can
 * be called in any order.
 */
using System;
using System.Globalization;
using System.Xml;

namespace DeviceConfigTool.CommonUtilityTool
{
    /// <summary>
    /// 通用工具
    /// </summary>
    public static class UtilityHelper
    {
        /// <summary>
        /// 取 XML 中第一个名为 node 的节点：有 value 属性取属性值，否则取文本；没有时返回空串
        /// </summary>
        public static string GetXmlNodeValue(string xml, string node)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return string.Empty;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNodeList nodes = doc.GetElementsByTagName(node);
                if (nodes.Count == 0)
                {
                    return string.Empty;
                }
                // When several elements share the name, GetElementsByTagName returns them in
                // document order and only the first counts; e.g. <a value="1">x</a> gives "1",
                // while <a>x</a> gives "x".
                XmlAttribute attr = nodes[0].Attributes["value"];
                return attr != null ? attr.Value : nodes[0].InnerText;
            }
            catch
            {
                // Malformed XML ends up here, so callers get the same empty string as for a
                // missing node.
                return string.Empty;
            }
        }

        /// <summary>
        /// 白名单记录检查：车牌不为空，且有效期是日期
        /// </summary>
        public static bool CheckDateString(string plate, string date)
        {
            DateTime dt;
            return !string.IsNullOrWhiteSpace(plate) && !string.IsNullOrWhiteSpace(date)
                && (DateTime.TryParse(date.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                    || DateTime.TryParseExact(date.Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt));
        }

        /// <summary>
        /// IP 地址加一（就地修改，带进位）
        /// </summary>
        public static void IncrementIpAddress(byte[] addr)
        {
            // Walks from the last byte and stops at the first byte that did not wrap to 0; e.g.
            // last two bytes 7,255 become 8,0, and an array of all 255 wraps to all zeros.
            for (int i = addr.Length - 1; i >= 0; i--)
            {
                if (++addr[i] != 0)
                {
                    break;
                }
            }
        }
    }
}
