/*
 * Fetches a binary file from an HTTP server. The public entry point sends the request fields as a
 * JSON POST body and reads the reply with plain string searches rather than a JSON parser,
 * decoding the BINARY_DATA field from Base64. Failures are not thrown to the caller. They come
 * back as a JsonResponse whose message holds the server's error body or the exception text, while
 * a successful result has message set to null.
 */
using System;
using System.IO;
using System.Net;

namespace BINProtocol
{
    public class HttpUtils
    {
        public class JsonRequest
        {
            public string userName;
            public string userPass;
            public string deviceId;
            public string deviceType;
            public string deviceSubType;
            public string binaryType;
            public string binaryVersion;
        }

        public class JsonResponse
        {
            public string deviceId;
            public string deviceType;
            public string deviceSubType;
            public string binaryType;
            public string binaryVersion;
            public byte[] binaryData;
            public string message;
        }


        public static JsonResponse getSelnotixFile(string server, JsonRequest requestObj)
        {
            JsonResponse responseObj = null;

            // ServicePointManager.SecurityProtocol is process-wide, so forcing TLS 1.2 here also
            // applies to every later request in the process.
            try
            {

                //Https protocol version
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                //Create request
                var request = WebRequest.Create(server) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
                request.ContentType = "application/json";
                request.Method = "POST";
                // Timeout (3000 ms) limits the wait for the request stream and the response;
                // ReadWriteTimeout (2000 ms) limits each stream read or write.
                request.Timeout = 3000;
                request.ReadWriteTimeout = 2000;
                // Sends the body at once instead of waiting for a 100-Continue reply.
                request.ServicePoint.Expect100Continue = false;
                using (var requestStream = new StreamWriter(request.GetRequestStream()))
                {
                    string data = buildRequestJsonString(requestObj);
                    requestStream.Write(data);
                    requestStream.Flush();
                }
                string jsonString;
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    //Read response
                    var ResponseStream = new StreamReader(response.GetResponseStream());
                    jsonString = ResponseStream.ReadToEnd();
                }


                //Respons result
                responseObj = handleResponseJsonString(jsonString);
                // A null message marks success; every failure path below sets message.
                responseObj.message = null;
                return responseObj;
            }
            catch (WebException e)
            {
                // HTTP status errors carry the server's reply in e.Response, and its body becomes
                // the message. On a timeout or connection failure e.Response is null, so the read
                // throws and the inner catch falls back to e.Message.
                responseObj = new JsonResponse();
                try
                {
                    using (e.Response)
                    {
                        string jsonString = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                        responseObj.message = jsonString;
                    }
                }
                catch
                {
                    responseObj.message = e.Message;
                }
                return responseObj;
            }
            catch (Exception e)
            {
                // Other failures end here with only message set, including a BINARY_DATA value
                // that is not valid Base64.
                responseObj = new JsonResponse();
                responseObj.message = e.Message;
                return responseObj;
            }
        }

        static JsonResponse handleResponseJsonString(string jsonObj)
        {
            JsonResponse respObj = new JsonResponse();
            
            respObj.deviceId = myJSONGetValue(jsonObj, "\"DEVICE_ID\":\"");
            respObj.deviceType = myJSONGetValue(jsonObj, "\"DEVICE_TYPE\":\"");
            respObj.deviceSubType = myJSONGetValue(jsonObj, "\"DEVICE_SUBTYPE\":\"");
            respObj.binaryType = myJSONGetValue(jsonObj, "\"BINARY_TYPE\":\"");
            respObj.binaryVersion = myJSONGetValue(jsonObj, "\"BINARY_VERSION\":\"");
            // A missing BINARY_DATA key gives an empty string, which decodes to an empty array
            // rather than failing.
            respObj.binaryData = Convert.FromBase64String(myJSONGetValue(jsonObj, "\"BINARY_DATA\":\""));

            return respObj;
        }

        static string buildRequestJsonString(JsonRequest rObj)
        {            
            // BINARY_DATA is always sent empty, and null fields become empty strings through
            // jsonEscape.
            string json  =                 
                "{" +
                    "\"USER_NAME\":\"" + jsonEscape(rObj.userName) + "\"," +
                    "\"USER_PASS\":\"" + jsonEscape(rObj.userPass) + "\"," +
                    "\"DEVICE_ID\":\"" + jsonEscape(rObj.deviceId) + "\"," +
                    "\"DEVICE_TYPE\":\"" + jsonEscape(rObj.deviceType) + "\"," +
                    "\"DEVICE_SUBTYPE\":\"" + jsonEscape(rObj.deviceSubType) + "\"," +
                    "\"BINARY_TYPE\":\"" + jsonEscape(rObj.binaryType) + "\"," +
                    "\"BINARY_VERSION\":\"" + jsonEscape(rObj.binaryVersion) + "\"," +
                    "\"BINARY_DATA\":\"\"" +
                "}";
            return json;
        }

        static string jsonEscape(string value)
        {
            // Backslashes are escaped before quotes, so the backslashes added for quotes are not
            // doubled: a"b\ becomes a\"b\\. Other characters pass through unchanged.
            return value == null ? "" : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        static string myJSONGetValue(string jsonAll, string jsonVar)
        {
            int cStart;
            int cEnd;
            int cLen;
            string sStr;

            // jsonVar ends with the value's opening quote, as in "DEVICE_ID":", so the value
            // starts right after the match; whitespace after the colon stops the key from
            // matching. A match at index 0 counts as missing, and a reply that starts with a brace
            // cannot place a key there.
            cStart = jsonAll.IndexOf(jsonVar);

            if (cStart < 1) return "";
            else
            {
                cStart += jsonVar.Length;
                // The value runs to the next double quote, so {"DEVICE_ID":"A1"} yields A1; if no
                // closing quote follows, the result is empty.
                cEnd = jsonAll.IndexOf("\"", cStart);
                if (cEnd < 1) return "";
                else
                {
                    cLen = cEnd - cStart;
                    sStr = jsonAll.Substring(cStart, cLen);
                    return sStr;
                }
            }
        }

    }
}
