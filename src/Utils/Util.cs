/*
 * Small helpers for joining URL paths with query parameters, wrapping Newtonsoft JSON tokens in
 * IJObj types, and turning strings into readable streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CALDATO.Xamarin.Common.Utils
{
    public static class Util
    {
        public static string Href(string path1, string path2)
        {
            // A slash is added only when path1 lacks a trailing one; a leading slash on path2 is
            // kept, e.g. "a/" and "/b" give "a//b".
            if (path1.EndsWith("/"))
                return path1 + path2;
            return path1 + "/" + path2;
        }
        
        public static string Href(string path1, string path2, params string[] options)
        {
            var result = Href(path1, path2);
            // Options are name/value pairs; the first pair gets "?" and later ones "&", e.g.
            // Href("x", "y", "p", "1", "q", "2") gives "x/y?p=1&q=2".
            for (var i = 0; i < options.Length; i+=2)
            {
                result += i == 0 ? "?" : "&";
                result += options[i] + "=" + options[i + 1];
            }
            return result;
        }

        public static T Obj<T>(this IJObj obj, string fieldName) where T : IJObj, new()
        {
            var jObj = obj.JObj?[fieldName];
            // A null wrapped object, a missing field, or a token with no child values gives
            // default.
            if (jObj == null || !jObj.HasValues)
                return default;
            return new T {JObj = (JObject) jObj};
        }
        
        public static List<T> PropertyAsList<T>(this JToken jToken) where T : IJObj, new()
        {
            // Anything other than a JArray, including null, gives an empty list rather than null.
            if (!(jToken is JArray jArray))
                return new List<T>(0);
            return jArray
                .Select(jObj => new T {JObj = (JObject) jObj}).ToList();
        }
        
        public static List<string> PropertyAsStringList(this JToken jToken)
        {
            if (!(jToken is JArray jArray))
                return new List<string>(0);
            return jArray.Select(jObj => jObj.Value<string>()).ToList();
        }

        public static Stream ToStream(this string s)
        {
            return s.ToStream(Encoding.UTF8);
        }

        public static Stream ToStream(this string s, Encoding encoding)
        {
            // A null string becomes an empty stream.
            return new MemoryStream(encoding.GetBytes(s ?? ""));
        }


    }
}
