/*
 * Produces a Base64 HMAC-SHA1 signature, keyed by the UTF-8 bytes of the secret, over a
 * newline-joined string. The string holds method, Accept, Content-MD5, Content-Type and Date, then
 * one key:value line per header, then the resource with no trailing newline. A null or empty field
 * still adds its newline, so the fixed lines keep their positions.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Wormhole
{
    public class AliyunSignatureHelper
    {
        public static string GenerateSignature(
            string httpMethod,
            string accept,
            string contentMd5,
            string contentType,
            string date,
            Dictionary<string, string> headers,
            string resource,
            string accessKeySecret)
        {
            StringBuilder signStringBuilder = new StringBuilder();

            // 拼接请求头+Date
            signStringBuilder.Append(httpMethod).Append("\n");
            signStringBuilder.Append(accept).Append("\n");
            signStringBuilder.Append(contentMd5).Append("\n");
            signStringBuilder.Append(contentType).Append("\n");
            signStringBuilder.Append(date).Append("\n");

            // 拼接OSS头
            foreach (var header in headers)
            {
                // Only keys are lowercased, and headers follow the dictionary's enumeration order
                // without sorting, so the signed string and the signature depend on that order.
                signStringBuilder.Append(header.Key.ToLower())
                    .Append(":")
                    .Append(header.Value)
                    .Append("\n");
            }

            // 拼接资源URI
            signStringBuilder.Append(resource);

            // 使用HMAC-SHA1算法生成签名
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(accessKeySecret)))
            {
                byte[] signBytes = hmac.ComputeHash(Encoding.UTF8.GetBytes(signStringBuilder.ToString()));
                return Convert.ToBase64String(signBytes);
            }
        }
    }
}
