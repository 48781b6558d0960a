/*
 * Declares a connector contract supplying a certificate chain and an iTextSharp external signature
 * for PDF signing.
 */
using System;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf.security;

namespace com.evvirio.prosigner.mw.api
{
    public interface SignServerConnectorAPI
    {
        void init();//初始化

        void login(String userName, String PIN);//登陆

        void logout();//退出登录

        void dispose();//释放

        /// <summary>
        /// X509Certificate resolves to the BouncyCastle type, not the System one.
        /// </summary>
        ICollection<X509Certificate> getCertificateChain();//得到证书链

        IExternalSignature getRSASignature();//得到RSA签名
    }
}
