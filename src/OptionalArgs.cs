/*
 * Wraps an optional JSON options string and exposes typed settings that are read on demand. The
 * constructor parses the string once, and every getter reads from that same object. Each getter
 * falls back to a default when its key is absent or when the input was null, empty or unparsable.
 */
using System;

namespace UIRPACore
{
    public class OptionalArgs
    {
        private readonly Newtonsoft.Json.Linq.JObject _jOption;
        public OptionalArgs(string args)
        {
            try
            {
                // Null or empty input leaves _jOption null, and a parse failure caught below does
                // the same. Every getter treats a null _jOption as if all keys were absent.
                _jOption = (args == null || args.Equals(string.Empty))? null : Newtonsoft.Json.Linq.JObject.Parse(args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// A missing key defaults to true here, while bContinueOnError defaults to false. A present
        /// value that cannot convert to bool throws on the cast when the property is read.
        /// </summary>
        public bool bSetForeground => _jOption?["bSetForeground"] == null || (bool)_jOption["bSetForeground"];
        public bool bContinueOnError => _jOption?["bContinueOnError"] != null && (bool) _jOption["bContinueOnError"];
        public int iDelayAfter => (_jOption?["iDelayAfter"] == null) ? 0 : (int) _jOption["iDelayAfter"];
        public int iDelayBefore => (_jOption?["iDelayBefore"] == null) ? 0 : (int) _jOption["iDelayBefore"];
        public string sDisplayName => (_jOption?["sDisplayName"] == null) ? "" : (string) _jOption["sDisplayName"];
        public int iCursorOffsetX => (_jOption?["iCursorOffsetX"] == null) ? 0 : (int)_jOption["iCursorOffsetX"];
        public int iCursorOffsetY => (_jOption?["iCursorOffsetY"] == null) ? 0 : (int)_jOption["iCursorOffsetY"];
        public Newtonsoft.Json.Linq.JToken font => _jOption?["font"];
        
        public Common.SimulateModel sSimulate
        {
            get
            {
                // Only a JSON string selects a model, and the comparison is case-sensitive. Any
                // other string, number or missing key falls through to Simulate.
                if (_jOption != null && _jOption["sSimulate"] != null
                    && Newtonsoft.Json.Linq.JTokenType.String == _jOption["sSimulate"].Type)
                {
                    string model = (string)_jOption["sSimulate"];
                    if (model.Equals("uia"))
                    {
                        return Common.SimulateModel.UIA;
                    }

                    if (model.Equals("message"))
                    {
                        return Common.SimulateModel.Message;
                    }
                }
                return Common.SimulateModel.Simulate;
            }
        }

        /// <summary>
        /// ToString gives the token's text, so a non-string value returns its JSON form rather than
        /// null.
        /// </summary>
        public string sKeyModifiers => (_jOption != null && _jOption["sKeyModifiers"] != null) ? _jOption["sKeyModifiers"].ToString() : null;

        public Common.MouseCursorPosition sCursorPosition
        {
            get
            {
                if (_jOption?["sCursorPosition"] == null)
                    return Common.MouseCursorPosition.Center;
                if (Newtonsoft.Json.Linq.JTokenType.String != _jOption["sCursorPosition"].Type)
                    return (Common.MouseCursorPosition)(int)_jOption["sCursorPosition"];
                string position = (string)_jOption["sCursorPosition"];
                if (position.Equals("TopLeft"))
                {
                    return Common.MouseCursorPosition.TopLeft;
                }
                else if (position.Equals("TopRight"))
                {
                    return Common.MouseCursorPosition.TopRight;
                }
                else if (position.Equals("BottomLeft"))
                {
                    return Common.MouseCursorPosition.BottomLeft;
                }
                else if (position.Equals("BottomRight"))
                {
                    return Common.MouseCursorPosition.BottomRight;
                }

                // An unrecognized name ends up here, giving the same Center as a missing key.
                return Common.MouseCursorPosition.Center;
            }
        }
    }
}
