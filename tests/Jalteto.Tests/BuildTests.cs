/*
 * Checks the request signature and the mapping from file name to media type. The signature test
 * builds the expected HMAC-SHA1 itself, keyed with the session secret over the session key,
 * method, request path and date joined as query pairs, and compares its uppercase hex with
 * APIUtil.getSignature. The media type test waits until the helper's extension table knows "jpg",
 * then checks case, names with several dots, and names with no extension or an unknown one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CloudAPI_Task;
using Xunit;

namespace Jalteto.Tests
{
    public class SignatureAndMediaTypeTests
    {
        [Fact]
        public void SignatureIsHmacSha1OverSessionMethodPathAndDate()
        {
            Dictionary<string, string> values = new Dictionary<string, string>()
            {
                { "sessionKey", "key-1" }, { "Operate", "GET" }, { "RequestURI", "/listFiles.action" },
                { "Date", "Fri, 18 Dec 2026 12:00:00 GMT" }, { "sessionSecret", "secret-1" }
            };
            // The signed text starts with "SessionKey" although the dictionary key is
            // "sessionKey"; sessionSecret is used only as the HMAC key and never appears in the
            // text.
            byte[] expected = new HMACSHA1(Encoding.UTF8.GetBytes("secret-1")).ComputeHash(Encoding.UTF8.GetBytes(
                "SessionKey=key-1&Operate=GET&RequestURI=/listFiles.action&Date=Fri, 18 Dec 2026 12:00:00 GMT"));

            Assert.Equal(Convert.ToHexString(expected), APIUtil.getSignature(values));
            // A null key gives null rather than throwing.
            Assert.Null(APIUtil.hmac_sha1("text", null));
        }

        [Fact]
        public void MediaTypeComesFromTheExtensionTableInMediaTypeXml()
        {
            FileSystemHelper helper = FileSystemManager.CreateInstance()._helper;
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 5 s until the table has been filled; past that the
            // asserts below run anyway and fail.
            while (!helper.isContainsMediaByName("jpg") && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }

            // The upper-case "JPG" still matches "jpg", so the extension lookup ignores case.
            Assert.Equal(MediaType.MediaType_Image, helper.getFileMediaTypeByName("Photo.JPG"));
            Assert.Equal(MediaType.MediaType_Music, helper.getFileMediaTypeByName("song.mp3"));
            // Only the part after the last dot counts: "a.b.pdf" is a pdf.
            Assert.Equal(MediaType.MediaType_Document, helper.getFileMediaTypeByName("a.b.pdf"));
            // Web pages are numbered above documents, so they count as unknown.
            Assert.Equal(MediaType.MediaType_Other, helper.getFileMediaTypeByName("index.html"));
            // A name without a dot, like an extension missing from the table, falls back to
            // MediaType_Other.
            Assert.Equal(MediaType.MediaType_Other, helper.getFileMediaTypeByName("README"));
            Assert.Equal(MediaType.MediaType_Other, helper.getFileMediaTypeByName("data.xyz"));
        }
    }
}
