/*
 * A settings response carries a status, a message, an int error code and a list of WebSetting
 * entries. Each entry has an id, key, domain, untyped Keydata and a string value.
 */
using System.Collections.Generic;

namespace Welnovel.Models
{
    public class WebSettingResponse
    {
        public bool Status { get; set; }
        public string Message { get; set; }
        public List<WebSetting> Data { get; set; }
        public int ErrorCode { get; set; }
    }

    public class WebSetting
    {
        public int Websettingsid { get; set; }
        public string Key { get; set; }
        public string Domain { get; set; }
        public object Keydata { get; set; }
        public string Value { get; set; }
    }
}
