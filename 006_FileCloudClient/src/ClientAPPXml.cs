/*
 * Builds the XML command documents the client sends, and turns an XML string, optionally followed
 * by file bytes, into one length-prefixed byte packet. Every builder creates a new XmlDocument
 * with a utf-8 declaration and an XmlField root. Under that root sits a CF block, whose CmdName
 * text names the command and whose optional Message child holds command-specific fields. For every
 * command except PublicKeyRequest, the root also holds an SF block with u, p and t elements. The
 * builders fill in only CmdName, so any other value has to be set on the returned document before
 * it is turned into a string, because ProtocolWork takes a string rather than a document.
 * ProtocolWork writes the payload length through IntToBytes_NetFormate as a four-byte big-endian
 * prefix, then appends the UTF-8 XML, one zero byte and any file bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace FileCloudClient
{
    /// <summary>
    /// Holds only static members and no fields, so every call is independent. Each builder
    /// allocates a fresh XmlDocument, so a caller can fill in one returned document without
    /// touching any other document produced before or after it.
    /// </summary>
    class ClientAPPXml//用户请求命令类
    {
        //客户端向服务器申请公钥命令
        internal static XmlDocument PublicKeyRequest()
        {
            // Produces the smallest command: the declaration, then XmlField containing CF
            // containing CmdName, with no SF block and no Message block. Read through OuterXml, it
            // is the declaration followed by
            // <XmlField><CF><CmdName>PublicKeyRequest</CmdName></CF></XmlField>.
            XmlDocument PublicKeyRequestXml = new XmlDocument();

            // Passing null as the standalone argument leaves the standalone attribute out of the
            // declaration; the version and encoding strings are the same fixed values in every
            // builder.
            XmlDeclaration PublicKeyRequestDe = PublicKeyRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            // CreateElement makes elements with no namespace that belong to this document but stay
            // detached until AppendChild places them. An element created by one XmlDocument can
            // only be appended inside that same document.
            XmlElement PublicKeyRequestele = PublicKeyRequestXml.CreateElement("XmlField");
            XmlElement PublicKeyRequestCF = PublicKeyRequestXml.CreateElement("CF");
            XmlElement PublicKeyRequestCmdName = PublicKeyRequestXml.CreateElement("CmdName");

            // The declaration is appended before the root because XmlDocument accepts a
            // declaration only as its first child. The document may also hold just one top-level
            // element, XmlField, and every other element hangs beneath it.
            PublicKeyRequestXml.AppendChild(PublicKeyRequestDe);
            PublicKeyRequestXml.AppendChild(PublicKeyRequestele);
            PublicKeyRequestele.AppendChild(PublicKeyRequestCF);
            PublicKeyRequestCF.AppendChild(PublicKeyRequestCmdName);
            // InnerXml parses its value as markup. A plain word like this becomes a single text
            // node, but a value containing < or & would be parsed as markup or raise XmlException
            // instead of being stored as literal text.
            PublicKeyRequestCmdName.InnerXml = "PublicKeyRequest";
            return PublicKeyRequestXml;



        }
        //客户端向服务器申请分配IP和端口命令
        internal static XmlDocument DispatchRequest()
        {
            // Adds the SF block that every builder except PublicKeyRequest carries: three sibling
            // elements u, p and t. They are created and appended here but never given content, so
            // they serialize as empty elements such as <u />.
            XmlDocument DispatchRequestXml = new XmlDocument();

            XmlDeclaration DispatchRequestDe = DispatchRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement DispatchRequestele = DispatchRequestXml.CreateElement("XmlField");
            XmlElement DispatchRequestCF = DispatchRequestXml.CreateElement("CF");
            XmlElement DispatchRequestCmdName = DispatchRequestXml.CreateElement("CmdName");
            XmlElement DispatchRequestSF = DispatchRequestXml.CreateElement("SF");
            XmlElement DispatchRequestSFu = DispatchRequestXml.CreateElement("u");
            XmlElement DispatchRequestSFp = DispatchRequestXml.CreateElement("p");
            XmlElement DispatchRequestSFt = DispatchRequestXml.CreateElement("t");
            // The order of the appends sets the serialized order. CF is appended to XmlField
            // before SF, so CF always comes first, and inside SF the children come out as u, p, t.
            DispatchRequestXml.AppendChild(DispatchRequestDe);
            DispatchRequestXml.AppendChild(DispatchRequestele);
            DispatchRequestele.AppendChild(DispatchRequestCF);
            DispatchRequestCF.AppendChild(DispatchRequestCmdName);
            DispatchRequestele.AppendChild(DispatchRequestSF);
            DispatchRequestSF.AppendChild(DispatchRequestSFu);
            DispatchRequestSF.AppendChild(DispatchRequestSFp);
            DispatchRequestSF.AppendChild(DispatchRequestSFt);
            // CmdName is filled after it is already inside the tree. This works because the
            // variables refer to the live nodes, so setting the text now changes the document that
            // is returned.
            DispatchRequestCmdName.InnerXml = "DispatchRequest";
            return DispatchRequestXml;
        }

        //客户端向服务器申请容量命令
        internal static XmlDocument UserInitRequest()
        {
            // Builds exactly the same tree as DispatchRequest and LogonRequest: CF with only
            // CmdName, plus an SF block. The documents differ solely in the CmdName text, so that
            // text is the only thing in the XML that tells these commands apart.
            XmlDocument UserInitRequestXml = new XmlDocument();

            XmlDeclaration UserInitRequestDe = UserInitRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement UserInitRequestele = UserInitRequestXml.CreateElement("XmlField");
            XmlElement UserInitRequestCF = UserInitRequestXml.CreateElement("CF");
            XmlElement UserInitRequestCmdName = UserInitRequestXml.CreateElement("CmdName");

            XmlElement UserInitRequestSF = UserInitRequestXml.CreateElement("SF");
            XmlElement UserInitRequestSFu = UserInitRequestXml.CreateElement("u");
            XmlElement UserInitRequestSFp = UserInitRequestXml.CreateElement("p");
            XmlElement UserInitRequestSFt = UserInitRequestXml.CreateElement("t");
            UserInitRequestXml.AppendChild(UserInitRequestDe);
            UserInitRequestXml.AppendChild(UserInitRequestele);

            UserInitRequestele.AppendChild(UserInitRequestCF);
            UserInitRequestCF.AppendChild(UserInitRequestCmdName);

            UserInitRequestele.AppendChild(UserInitRequestSF);
            UserInitRequestSF.AppendChild(UserInitRequestSFu);
            UserInitRequestSF.AppendChild(UserInitRequestSFp);
            UserInitRequestSF.AppendChild(UserInitRequestSFt);
            UserInitRequestCmdName.InnerXml = "UserInitRequest";
            return UserInitRequestXml;
        }

        //客户端向服务器申请注册命令
        internal static XmlDocument RegisterRequest()
        {
            // Adds a Message element inside CF holding one empty TelPhone element, alongside the
            // usual CmdName and the SF block with u, p and t.
            XmlDocument RegisterRequestXml = new XmlDocument();

            XmlDeclaration RegisterRequestDe = RegisterRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement RegisterRequestele = RegisterRequestXml.CreateElement("XmlField");
            XmlElement RegisterRequestCF = RegisterRequestXml.CreateElement("CF");
            XmlElement RegisterRequestCmdName = RegisterRequestXml.CreateElement("CmdName");

            XmlElement RegisterRequestSF = RegisterRequestXml.CreateElement("SF");
            XmlElement RegisterRequestSFu = RegisterRequestXml.CreateElement("u");
            XmlElement RegisterRequestSFp = RegisterRequestXml.CreateElement("p");
            XmlElement RegisterRequestSFt = RegisterRequestXml.CreateElement("t");
            XmlElement RegisterRequestMsg = RegisterRequestXml.CreateElement("Message");
            XmlElement RegisterRequesTel = RegisterRequestXml.CreateElement("TelPhone");
            // Message is appended to CF before CmdName is, so here CF serializes as Message then
            // CmdName. That is the reverse of every other builder with a Message block, and
            // anything that reads CF children by position rather than by name sees a different
            // order in this document.
            RegisterRequestCF.AppendChild(RegisterRequestMsg);
            RegisterRequestMsg.AppendChild(RegisterRequesTel);

            // The Message subtree is built before CF joins the document. AppendChild also works on
            // detached nodes, so the final tree is the same as if CF had been placed first.
            RegisterRequestXml.AppendChild(RegisterRequestDe);
            RegisterRequestXml.AppendChild(RegisterRequestele);

            RegisterRequestele.AppendChild(RegisterRequestCF);
            RegisterRequestCF.AppendChild(RegisterRequestCmdName);

            RegisterRequestele.AppendChild(RegisterRequestSF);
            RegisterRequestSF.AppendChild(RegisterRequestSFu);
            RegisterRequestSF.AppendChild(RegisterRequestSFp);
            RegisterRequestSF.AppendChild(RegisterRequestSFt);

            RegisterRequestCmdName.InnerXml = "RegisterRequest";
            return RegisterRequestXml;
        }

        //客户端向服务器发送手机验证码命令
        internal static XmlDocument RegisterVCodeRequest()
        {
            // Builds CF with CmdName and a Message holding TelPhone and VerifyCode, plus the SF
            // block. Unlike RegisterRequest, CmdName here comes before Message inside CF.
            XmlDocument RegisterVCodeRequestXml = new XmlDocument();

            XmlDeclaration RegisterVCodeRequestDe = RegisterVCodeRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement RegisterVCodeRequestele = RegisterVCodeRequestXml.CreateElement("XmlField");
            XmlElement RegisterVCodeRequestCF = RegisterVCodeRequestXml.CreateElement("CF");
            XmlElement RegisterVCodeRequestCmdName = RegisterVCodeRequestXml.CreateElement("CmdName");

            XmlElement RegisterVCodeRequestMsg = RegisterVCodeRequestXml.CreateElement("Message");
            XmlElement RegisterVCodeRequestVCode = RegisterVCodeRequestXml.CreateElement("VerifyCode");

            XmlElement RegisterVCodeRequestSF = RegisterVCodeRequestXml.CreateElement("SF");
            XmlElement RegisterVCodeRequestSFu = RegisterVCodeRequestXml.CreateElement("u");
            XmlElement RegisterVCodeRequestSFp = RegisterVCodeRequestXml.CreateElement("p");
            XmlElement RegisterVCodeRequestSFt = RegisterVCodeRequestXml.CreateElement("t");
            XmlElement RegisterVCodeRequesTel = RegisterVCodeRequestXml.CreateElement("TelPhone");
            // TelPhone is attached to Message before VerifyCode, and before Message itself joins
            // CF, so the serialized Message lists TelPhone first and VerifyCode second.
            RegisterVCodeRequestMsg.AppendChild(RegisterVCodeRequesTel);

            RegisterVCodeRequestXml.AppendChild(RegisterVCodeRequestDe);
            RegisterVCodeRequestXml.AppendChild(RegisterVCodeRequestele);

            RegisterVCodeRequestele.AppendChild(RegisterVCodeRequestCF);
            RegisterVCodeRequestCF.AppendChild(RegisterVCodeRequestCmdName);
            RegisterVCodeRequestCF.AppendChild(RegisterVCodeRequestMsg);
            RegisterVCodeRequestMsg.AppendChild(RegisterVCodeRequestVCode);

            RegisterVCodeRequestele.AppendChild(RegisterVCodeRequestSF);
            RegisterVCodeRequestSF.AppendChild(RegisterVCodeRequestSFu);
            RegisterVCodeRequestSF.AppendChild(RegisterVCodeRequestSFp);
            RegisterVCodeRequestSF.AppendChild(RegisterVCodeRequestSFt);
            RegisterVCodeRequestCmdName.InnerXml = "RegisterVCodeRequest";
            return RegisterVCodeRequestXml;
        }

        //客户端向服务器发送登陆命令
        internal static XmlDocument LogonRequest()
        {
            // Same structure as UserInitRequest: CF with CmdName only, and an SF block with empty
            // u, p and t. Only the CmdName text LogonRequest sets it apart.
            XmlDocument LogonRequestXml = new XmlDocument();

            XmlDeclaration LogonRequestDe = LogonRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement LogonRequestele = LogonRequestXml.CreateElement("XmlField");
            XmlElement LogonRequestCF = LogonRequestXml.CreateElement("CF");
            XmlElement LogonRequestCmdName = LogonRequestXml.CreateElement("CmdName");

            XmlElement LogonRequestSF = LogonRequestXml.CreateElement("SF");
            XmlElement LogonRequestSFu = LogonRequestXml.CreateElement("u");
            XmlElement LogonRequestSFp = LogonRequestXml.CreateElement("p");
            XmlElement LogonRequestSFt = LogonRequestXml.CreateElement("t");
            LogonRequestXml.AppendChild(LogonRequestDe);
            LogonRequestXml.AppendChild(LogonRequestele);

            LogonRequestele.AppendChild(LogonRequestCF);
            LogonRequestCF.AppendChild(LogonRequestCmdName);

            LogonRequestele.AppendChild(LogonRequestSF);
            LogonRequestSF.AppendChild(LogonRequestSFu);
            LogonRequestSF.AppendChild(LogonRequestSFp);
            LogonRequestSF.AppendChild(LogonRequestSFt);
            LogonRequestCmdName.InnerXml = "LogonRequest";
            return LogonRequestXml;
        }

        //客户端向服务器发送上传文件命令
        internal static XmlDocument PushRequest()
        {
            // Builds CF with CmdName and a Message containing one empty FileName element, plus the
            // SF block. No file content goes into the XML; the two-argument ProtocolWork is the
            // shown way to send raw bytes after it.
            XmlDocument PushRequestXml = new XmlDocument();

            XmlDeclaration PushRequestDe = PushRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement PushRequestele = PushRequestXml.CreateElement("XmlField");
            XmlElement PushRequestCF = PushRequestXml.CreateElement("CF");
            XmlElement PushRequestCmdName = PushRequestXml.CreateElement("CmdName");
            XmlElement PushRequestMsg = PushRequestXml.CreateElement("Message");
            XmlElement PushRequestFileName = PushRequestXml.CreateElement("FileName");

            XmlElement PushRequestSF = PushRequestXml.CreateElement("SF");
            XmlElement PushRequestSFu = PushRequestXml.CreateElement("u");
            XmlElement PushRequestSFp = PushRequestXml.CreateElement("p");
            XmlElement PushRequestSFt = PushRequestXml.CreateElement("t");
            PushRequestXml.AppendChild(PushRequestDe);
            PushRequestXml.AppendChild(PushRequestele);

            PushRequestele.AppendChild(PushRequestCF);
            PushRequestCF.AppendChild(PushRequestCmdName);
            PushRequestCF.AppendChild(PushRequestMsg);
            PushRequestMsg.AppendChild(PushRequestFileName);

            PushRequestele.AppendChild(PushRequestSF);
            PushRequestSF.AppendChild(PushRequestSFu);
            PushRequestSF.AppendChild(PushRequestSFp);
            PushRequestSF.AppendChild(PushRequestSFt);
            PushRequestCmdName.InnerXml = "PushRequest" ;
            return PushRequestXml;
        }

        //客户端向服务器发送下载文件命令
        internal static XmlDocument PullRequest()
        {
            // The tree is identical to PushRequest's, with a Message holding a single FileName;
            // only the CmdName text PullRequest differs.
            XmlDocument PullRequestXml = new XmlDocument();

            XmlDeclaration PullRequestDe = PullRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement PullRequestele = PullRequestXml.CreateElement("XmlField");
            XmlElement PullRequestCF = PullRequestXml.CreateElement("CF");
            XmlElement PullRequestCmdName = PullRequestXml.CreateElement("CmdName");
            XmlElement PullRequestMsg = PullRequestXml.CreateElement("Message");
            XmlElement PullRequestFileName = PullRequestXml.CreateElement("FileName");

            XmlElement PullRequestSF = PullRequestXml.CreateElement("SF");
            XmlElement PullRequestSFu = PullRequestXml.CreateElement("u");
            XmlElement PullRequestSFp = PullRequestXml.CreateElement("p");
            XmlElement PullRequestSFt = PullRequestXml.CreateElement("t");
            PullRequestXml.AppendChild(PullRequestDe);
            PullRequestXml.AppendChild(PullRequestele);

            PullRequestele.AppendChild(PullRequestCF);
            PullRequestCF.AppendChild(PullRequestCmdName);
            PullRequestCF.AppendChild(PullRequestMsg);
            PullRequestMsg.AppendChild(PullRequestFileName);

            PullRequestele.AppendChild(PullRequestSF);
            PullRequestSF.AppendChild(PullRequestSFu);
            PullRequestSF.AppendChild(PullRequestSFp);
            PullRequestSF.AppendChild(PullRequestSFt);
            PullRequestCmdName.InnerXml = "PullRequest";
            return PullRequestXml;
        }

        //客户端向服务器发送文件列表命令
        internal static XmlDocument GetFileListRequest()
        {
            // Another document whose CF holds only CmdName, plus SF. No Message element is
            // created, so this command carries no fields beyond u, p and t.
            XmlDocument GetFileListRequestXml = new XmlDocument();

            XmlDeclaration GetFileListRequestDe = GetFileListRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement GetFileListRequestele = GetFileListRequestXml.CreateElement("XmlField");
            XmlElement GetFileListRequestCF = GetFileListRequestXml.CreateElement("CF");
            XmlElement GetFileListRequestCmdName = GetFileListRequestXml.CreateElement("CmdName");

            XmlElement GetFileListRequestSF = GetFileListRequestXml.CreateElement("SF");
            XmlElement GetFileListRequestSFu = GetFileListRequestXml.CreateElement("u");
            XmlElement GetFileListRequestSFp = GetFileListRequestXml.CreateElement("p");
            XmlElement GetFileListRequestSFt = GetFileListRequestXml.CreateElement("t");
            GetFileListRequestXml.AppendChild(GetFileListRequestDe);
            GetFileListRequestXml.AppendChild(GetFileListRequestele);

            GetFileListRequestele.AppendChild(GetFileListRequestCF);
            GetFileListRequestCF.AppendChild(GetFileListRequestCmdName);

            GetFileListRequestele.AppendChild(GetFileListRequestSF);
            GetFileListRequestSF.AppendChild(GetFileListRequestSFu);
            GetFileListRequestSF.AppendChild(GetFileListRequestSFp);
            GetFileListRequestSF.AppendChild(GetFileListRequestSFt);
            GetFileListRequestCmdName.InnerXml = "GetFileListRequest";
            return GetFileListRequestXml;
        }

        //客户端向服务器发送删除命令
        internal static XmlDocument DelFileListRequest()
        {
            // Message holds one FileList element, created empty; nothing here adds children to it
            // or repeats it.
            XmlDocument DelFileListRequestXml = new XmlDocument();

            XmlDeclaration DelFileListRequestDe = DelFileListRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement DelFileListRequestele = DelFileListRequestXml.CreateElement("XmlField");
            XmlElement DelFileListRequestCF = DelFileListRequestXml.CreateElement("CF");
            XmlElement DelFileListRequestCmdName = DelFileListRequestXml.CreateElement("CmdName");
            XmlElement DelFileListRequestMsg = DelFileListRequestXml.CreateElement("Message");
            XmlElement DelFileListRequestFileList = DelFileListRequestXml.CreateElement("FileList");

            XmlElement DelFileListRequestSF = DelFileListRequestXml.CreateElement("SF");
            XmlElement DelFileListRequestSFu = DelFileListRequestXml.CreateElement("u");
            XmlElement DelFileListRequestSFp = DelFileListRequestXml.CreateElement("p");
            XmlElement DelFileListRequestSFt = DelFileListRequestXml.CreateElement("t");
            DelFileListRequestXml.AppendChild(DelFileListRequestDe);
            DelFileListRequestXml.AppendChild(DelFileListRequestele);

            DelFileListRequestele.AppendChild(DelFileListRequestCF);
            DelFileListRequestCF.AppendChild(DelFileListRequestCmdName);
            DelFileListRequestCF.AppendChild(DelFileListRequestMsg);
            DelFileListRequestMsg.AppendChild(DelFileListRequestFileList);

            DelFileListRequestele.AppendChild(DelFileListRequestSF);
            DelFileListRequestSF.AppendChild(DelFileListRequestSFu);
            DelFileListRequestSF.AppendChild(DelFileListRequestSFp);
            DelFileListRequestSF.AppendChild(DelFileListRequestSFt);
            DelFileListRequestCmdName.InnerXml = "DelFileListRequest";
            return DelFileListRequestXml;
        }

        //客户端重设密码申请命令
        internal static XmlDocument ResetPasswordRequest()
        {
            // Message holds one empty ModifyContent element. The tree matches ResetPhoneRequest's
            // and differs only in the CmdName text.
            XmlDocument ResetPasswordRequestXml = new XmlDocument();

            XmlDeclaration ResetPasswordRequestDe = ResetPasswordRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement ResetPasswordRequestele = ResetPasswordRequestXml.CreateElement("XmlField");
            XmlElement ResetPasswordRequestCF = ResetPasswordRequestXml.CreateElement("CF");
            XmlElement ResetPasswordRequestCmdName = ResetPasswordRequestXml.CreateElement("CmdName");
            XmlElement ResetPasswordRequestMsg = ResetPasswordRequestXml.CreateElement("Message");
            XmlElement ResetPasswordRequestModifyContent = ResetPasswordRequestXml.CreateElement("ModifyContent");

            XmlElement ResetPasswordRequestSF = ResetPasswordRequestXml.CreateElement("SF");
            XmlElement ResetPasswordRequestSFu = ResetPasswordRequestXml.CreateElement("u");
            XmlElement ResetPasswordRequestSFp = ResetPasswordRequestXml.CreateElement("p");
            XmlElement ResetPasswordRequestSFt = ResetPasswordRequestXml.CreateElement("t");
            ResetPasswordRequestXml.AppendChild(ResetPasswordRequestDe);
            ResetPasswordRequestXml.AppendChild(ResetPasswordRequestele);

            ResetPasswordRequestele.AppendChild(ResetPasswordRequestCF);
            ResetPasswordRequestCF.AppendChild(ResetPasswordRequestCmdName);
            ResetPasswordRequestCF.AppendChild(ResetPasswordRequestMsg);
            ResetPasswordRequestMsg.AppendChild(ResetPasswordRequestModifyContent);

            ResetPasswordRequestele.AppendChild(ResetPasswordRequestSF);
            ResetPasswordRequestSF.AppendChild(ResetPasswordRequestSFu);
            ResetPasswordRequestSF.AppendChild(ResetPasswordRequestSFp);
            ResetPasswordRequestSF.AppendChild(ResetPasswordRequestSFt);
            ResetPasswordRequestCmdName.InnerXml = "ResetPasswordRequest";
            return ResetPasswordRequestXml;
        }

        //客户端发送重设密码手机短信随机验证码命令
        internal static XmlDocument ResetPasswordVCodeRequest()
        {
            // Message holds VerifyCode followed by ModifyContent, in the order they are appended.
            // ResetPhoneOldVCodeRequest and ResetPhoneNewVCodeRequest build the same two-field
            // layout.
            XmlDocument ResetPasswordVCodeRequestXml = new XmlDocument();

            XmlDeclaration ResetPasswordVCodeRequestDe = ResetPasswordVCodeRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement ResetPasswordVCodeRequestele = ResetPasswordVCodeRequestXml.CreateElement("XmlField");
            XmlElement ResetPasswordVCodeRequestCF = ResetPasswordVCodeRequestXml.CreateElement("CF");
            XmlElement ResetPasswordVCodeRequestCmdName = ResetPasswordVCodeRequestXml.CreateElement("CmdName");
            XmlElement ResetPasswordVCodeRequestMsg = ResetPasswordVCodeRequestXml.CreateElement("Message");
            XmlElement ResetPasswordVCodeRequestVCode = ResetPasswordVCodeRequestXml.CreateElement("VerifyCode");
            XmlElement ResetPasswordVCodeRequestModifyContent = ResetPasswordVCodeRequestXml.CreateElement("ModifyContent");

            XmlElement ResetPasswordVCodeRequestSF = ResetPasswordVCodeRequestXml.CreateElement("SF");
            XmlElement ResetPasswordVCodeRequestSFu = ResetPasswordVCodeRequestXml.CreateElement("u");
            XmlElement ResetPasswordVCodeRequestSFp = ResetPasswordVCodeRequestXml.CreateElement("p");
            XmlElement ResetPasswordVCodeRequestSFt = ResetPasswordVCodeRequestXml.CreateElement("t");
            ResetPasswordVCodeRequestXml.AppendChild(ResetPasswordVCodeRequestDe);
            ResetPasswordVCodeRequestXml.AppendChild(ResetPasswordVCodeRequestele);

            ResetPasswordVCodeRequestele.AppendChild(ResetPasswordVCodeRequestCF);
            ResetPasswordVCodeRequestCF.AppendChild(ResetPasswordVCodeRequestCmdName);
            ResetPasswordVCodeRequestCF.AppendChild(ResetPasswordVCodeRequestMsg);
            ResetPasswordVCodeRequestMsg.AppendChild(ResetPasswordVCodeRequestVCode);
            ResetPasswordVCodeRequestMsg.AppendChild(ResetPasswordVCodeRequestModifyContent);

            ResetPasswordVCodeRequestele.AppendChild(ResetPasswordVCodeRequestSF);
            ResetPasswordVCodeRequestSF.AppendChild(ResetPasswordVCodeRequestSFu);
            ResetPasswordVCodeRequestSF.AppendChild(ResetPasswordVCodeRequestSFp);
            ResetPasswordVCodeRequestSF.AppendChild(ResetPasswordVCodeRequestSFt);
            ResetPasswordVCodeRequestCmdName.InnerXml = "ResetPasswordVCodeRequest";
            return ResetPasswordVCodeRequestXml;
        }

        //客户端重设手机申请命令
        internal static XmlDocument ResetPhoneRequest()
        {
            // Same tree as ResetPasswordRequest, a Message with ModifyContent only; the CmdName is
            // ResetPhoneRequest.
            XmlDocument ResetPhoneRequestXml = new XmlDocument();

            XmlDeclaration ResetPhoneRequestDe = ResetPhoneRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement ResetPhoneRequestele = ResetPhoneRequestXml.CreateElement("XmlField");
            XmlElement ResetPhoneRequestCF = ResetPhoneRequestXml.CreateElement("CF");
            XmlElement ResetPhoneRequestCmdName = ResetPhoneRequestXml.CreateElement("CmdName");
            XmlElement ResetPhoneRequestMsg = ResetPhoneRequestXml.CreateElement("Message");
            XmlElement ResetPhoneRequestModifyContent = ResetPhoneRequestXml.CreateElement("ModifyContent");

            XmlElement ResetPhoneRequestSF = ResetPhoneRequestXml.CreateElement("SF");
            XmlElement ResetPhoneRequestSFu = ResetPhoneRequestXml.CreateElement("u");
            XmlElement ResetPhoneRequestSFp = ResetPhoneRequestXml.CreateElement("p");
            XmlElement ResetPhoneRequestSFt = ResetPhoneRequestXml.CreateElement("t");
            ResetPhoneRequestXml.AppendChild(ResetPhoneRequestDe);
            ResetPhoneRequestXml.AppendChild(ResetPhoneRequestele);

            ResetPhoneRequestele.AppendChild(ResetPhoneRequestCF);
            ResetPhoneRequestCF.AppendChild(ResetPhoneRequestCmdName);
            ResetPhoneRequestCF.AppendChild(ResetPhoneRequestMsg);
            ResetPhoneRequestMsg.AppendChild(ResetPhoneRequestModifyContent);

            ResetPhoneRequestele.AppendChild(ResetPhoneRequestSF);
            ResetPhoneRequestSF.AppendChild(ResetPhoneRequestSFu);
            ResetPhoneRequestSF.AppendChild(ResetPhoneRequestSFp);
            ResetPhoneRequestSF.AppendChild(ResetPhoneRequestSFt);
            ResetPhoneRequestCmdName.InnerXml = "ResetPhoneRequest";
            return ResetPhoneRequestXml;
        }

        //客户端发送原手机短信验证码命令
        internal static XmlDocument ResetPhoneOldVCodeRequest()
        {
            // Message carries VerifyCode then ModifyContent, matching ResetPasswordVCodeRequest
            // element for element; the CmdName ResetPhoneOldVCodeRequest is the only difference.
            XmlDocument ResetPhoneOldVCodeRequestXml = new XmlDocument();

            XmlDeclaration ResetPhoneOldVCodeRequestDe = ResetPhoneOldVCodeRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement ResetPhoneOldVCodeRequestele = ResetPhoneOldVCodeRequestXml.CreateElement("XmlField");
            XmlElement ResetPhoneOldVCodeRequestCF = ResetPhoneOldVCodeRequestXml.CreateElement("CF");
            XmlElement ResetPhoneOldVCodeRequestCmdName = ResetPhoneOldVCodeRequestXml.CreateElement("CmdName");
            XmlElement ResetPhoneOldVCodeRequestMsg = ResetPhoneOldVCodeRequestXml.CreateElement("Message");
            XmlElement ResetPhoneOldVCodeRequestVCode = ResetPhoneOldVCodeRequestXml.CreateElement("VerifyCode");
            XmlElement ResetPhoneOldVCodeRequestModifyContent = ResetPhoneOldVCodeRequestXml.CreateElement("ModifyContent");

            XmlElement ResetPhoneOldVCodeRequestSF = ResetPhoneOldVCodeRequestXml.CreateElement("SF");
            XmlElement ResetPhoneOldVCodeRequestSFu = ResetPhoneOldVCodeRequestXml.CreateElement("u");
            XmlElement ResetPhoneOldVCodeRequestSFp = ResetPhoneOldVCodeRequestXml.CreateElement("p");
            XmlElement ResetPhoneOldVCodeRequestSFt = ResetPhoneOldVCodeRequestXml.CreateElement("t");
            ResetPhoneOldVCodeRequestXml.AppendChild(ResetPhoneOldVCodeRequestDe);
            ResetPhoneOldVCodeRequestXml.AppendChild(ResetPhoneOldVCodeRequestele);

            ResetPhoneOldVCodeRequestele.AppendChild(ResetPhoneOldVCodeRequestCF);
            ResetPhoneOldVCodeRequestCF.AppendChild(ResetPhoneOldVCodeRequestCmdName);
            ResetPhoneOldVCodeRequestCF.AppendChild(ResetPhoneOldVCodeRequestMsg);
            ResetPhoneOldVCodeRequestMsg.AppendChild(ResetPhoneOldVCodeRequestVCode);
            ResetPhoneOldVCodeRequestMsg.AppendChild(ResetPhoneOldVCodeRequestModifyContent);

            ResetPhoneOldVCodeRequestele.AppendChild(ResetPhoneOldVCodeRequestSF);
            ResetPhoneOldVCodeRequestSF.AppendChild(ResetPhoneOldVCodeRequestSFu);
            ResetPhoneOldVCodeRequestSF.AppendChild(ResetPhoneOldVCodeRequestSFp);
            ResetPhoneOldVCodeRequestSF.AppendChild(ResetPhoneOldVCodeRequestSFt);
            ResetPhoneOldVCodeRequestCmdName.InnerXml = "ResetPhoneOldVCodeRequest";
            return ResetPhoneOldVCodeRequestXml;
        } 

        //客户端发送重设新手机短信随机验证码命令
        internal static XmlDocument ResetPhoneNewVCodeRequest()
        {
            // Third builder with the VerifyCode and ModifyContent layout. It differs from
            // ResetPhoneOldVCodeRequest only in CmdName, so the CmdName text is all that separates
            // the old-phone and new-phone steps in the XML.
            XmlDocument ResetPhoneNewVCodeRequestXml = new XmlDocument();

            XmlDeclaration ResetPhoneNewVCodeRequestDe = ResetPhoneNewVCodeRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement ResetPhoneNewVCodeRequestele = ResetPhoneNewVCodeRequestXml.CreateElement("XmlField");
            XmlElement ResetPhoneNewVCodeRequestCF = ResetPhoneNewVCodeRequestXml.CreateElement("CF");
            XmlElement ResetPhoneNewVCodeRequestCmdName = ResetPhoneNewVCodeRequestXml.CreateElement("CmdName");
            XmlElement ResetPhoneNewVCodeRequestMsg = ResetPhoneNewVCodeRequestXml.CreateElement("Message");
            XmlElement ResetPhoneNewVCodeRequestVCode = ResetPhoneNewVCodeRequestXml.CreateElement("VerifyCode");
            XmlElement ResetPhoneNewVCodeRequestModifyContent = ResetPhoneNewVCodeRequestXml.CreateElement("ModifyContent");

            XmlElement ResetPhoneNewVCodeRequestSF = ResetPhoneNewVCodeRequestXml.CreateElement("SF");
            XmlElement ResetPhoneNewVCodeRequestSFu = ResetPhoneNewVCodeRequestXml.CreateElement("u");
            XmlElement ResetPhoneNewVCodeRequestSFp = ResetPhoneNewVCodeRequestXml.CreateElement("p");
            XmlElement ResetPhoneNewVCodeRequestSFt = ResetPhoneNewVCodeRequestXml.CreateElement("t");
            ResetPhoneNewVCodeRequestXml.AppendChild(ResetPhoneNewVCodeRequestDe);
            ResetPhoneNewVCodeRequestXml.AppendChild(ResetPhoneNewVCodeRequestele);

            ResetPhoneNewVCodeRequestele.AppendChild(ResetPhoneNewVCodeRequestCF);
            ResetPhoneNewVCodeRequestCF.AppendChild(ResetPhoneNewVCodeRequestCmdName);
            ResetPhoneNewVCodeRequestCF.AppendChild(ResetPhoneNewVCodeRequestMsg);
            ResetPhoneNewVCodeRequestMsg.AppendChild(ResetPhoneNewVCodeRequestVCode);
            ResetPhoneNewVCodeRequestMsg.AppendChild(ResetPhoneNewVCodeRequestModifyContent);

            ResetPhoneNewVCodeRequestele.AppendChild(ResetPhoneNewVCodeRequestSF);
            ResetPhoneNewVCodeRequestSF.AppendChild(ResetPhoneNewVCodeRequestSFu);
            ResetPhoneNewVCodeRequestSF.AppendChild(ResetPhoneNewVCodeRequestSFp);
            ResetPhoneNewVCodeRequestSF.AppendChild(ResetPhoneNewVCodeRequestSFt);
            ResetPhoneNewVCodeRequestCmdName.InnerXml = "ResetPhoneNewVCodeRequest";
            return ResetPhoneNewVCodeRequestXml;
        }

        //客户端注销登录申请命令
        internal static XmlDocument LogoutRequest()
        {
            // CF with CmdName only plus the SF block, the same shape as LogonRequest.
            XmlDocument LogoutRequestXml = new XmlDocument();

            XmlDeclaration LogoutRequestDe = LogoutRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement LogoutRequestele = LogoutRequestXml.CreateElement("XmlField");
            XmlElement LogoutRequestCF = LogoutRequestXml.CreateElement("CF");
            XmlElement LogoutRequestCmdName = LogoutRequestXml.CreateElement("CmdName");

            XmlElement LogoutRequestSF = LogoutRequestXml.CreateElement("SF");
            XmlElement LogoutRequestSFu = LogoutRequestXml.CreateElement("u");
            XmlElement LogoutRequestSFp = LogoutRequestXml.CreateElement("p");
            XmlElement LogoutRequestSFt = LogoutRequestXml.CreateElement("t");
            LogoutRequestXml.AppendChild(LogoutRequestDe);
            LogoutRequestXml.AppendChild(LogoutRequestele);

            LogoutRequestele.AppendChild(LogoutRequestCF);
            LogoutRequestCF.AppendChild(LogoutRequestCmdName);

            LogoutRequestele.AppendChild(LogoutRequestSF);
            LogoutRequestSF.AppendChild(LogoutRequestSFu);
            LogoutRequestSF.AppendChild(LogoutRequestSFp);
            LogoutRequestSF.AppendChild(LogoutRequestSFt);
            LogoutRequestCmdName.InnerXml = "LogoutRequest";
            return LogoutRequestXml;
        }

        //客户端发送注销登录手机短信随机验证码命令
        internal static XmlDocument LogoutVCodeRequest()
        {
            // Message holds just a VerifyCode element, with no TelPhone or ModifyContent, plus the
            // usual SF block.
            XmlDocument LogoutVCodeRequestXml = new XmlDocument();

            XmlDeclaration LogoutVCodeRequestDe = LogoutVCodeRequestXml.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement LogoutVCodeRequestele = LogoutVCodeRequestXml.CreateElement("XmlField");
            XmlElement LogoutVCodeRequestCF = LogoutVCodeRequestXml.CreateElement("CF");
            XmlElement LogoutVCodeRequestCmdName = LogoutVCodeRequestXml.CreateElement("CmdName");
            XmlElement LogoutVCodeRequestMsg = LogoutVCodeRequestXml.CreateElement("Message");
            XmlElement LogoutVCodeRequestVCode = LogoutVCodeRequestXml.CreateElement("VerifyCode");

            XmlElement LogoutVCodeRequestSF = LogoutVCodeRequestXml.CreateElement("SF");
            XmlElement LogoutVCodeRequestSFu = LogoutVCodeRequestXml.CreateElement("u");
            XmlElement LogoutVCodeRequestSFp = LogoutVCodeRequestXml.CreateElement("p");
            XmlElement LogoutVCodeRequestSFt = LogoutVCodeRequestXml.CreateElement("t");
            LogoutVCodeRequestXml.AppendChild(LogoutVCodeRequestDe);
            LogoutVCodeRequestXml.AppendChild(LogoutVCodeRequestele);

            LogoutVCodeRequestele.AppendChild(LogoutVCodeRequestCF);
            LogoutVCodeRequestCF.AppendChild(LogoutVCodeRequestCmdName);
            LogoutVCodeRequestCF.AppendChild(LogoutVCodeRequestMsg);
            LogoutVCodeRequestMsg.AppendChild(LogoutVCodeRequestVCode);

            LogoutVCodeRequestele.AppendChild(LogoutVCodeRequestSF);
            LogoutVCodeRequestSF.AppendChild(LogoutVCodeRequestSFu);
            LogoutVCodeRequestSF.AppendChild(LogoutVCodeRequestSFp);
            LogoutVCodeRequestSF.AppendChild(LogoutVCodeRequestSFt);
            LogoutVCodeRequestCmdName.InnerXml = "LogoutVCodeRequest";
            return LogoutVCodeRequestXml;
        }


        //只有Xml的命令包
        internal static byte[] ProtocolWork(string XmlStr)
        {
            // Frames a command that has no file data. The packet is four length bytes, then the
            // UTF-8 XML, then one trailing zero byte. For an XmlStr of 100 ASCII characters, the
            // XML is 100 bytes, the length written is 101 (00 00 00 65) and the returned array is
            // 105 bytes long.
            List<byte> temp = new List<byte>();
            byte[] package = new byte[4];
            // The length counts encoded bytes, not characters. An ASCII character takes one byte,
            // but a Chinese character takes three in UTF-8, so a 10-character Chinese string
            // contributes 30 bytes. Encoding.UTF8.GetBytes emits no byte-order mark, and a null
            // XmlStr makes it throw ArgumentNullException.
            byte[] XmlbyteTemp = System.Text.Encoding.UTF8.GetBytes(XmlStr);
            // A new byte array is zero-filled, so lastbyte is a single 0x00 that ends the XML and
            // is counted in the length.
            byte[] lastbyte = new byte[1];
            // The prefix value leaves out the four prefix bytes themselves, so the returned array
            // is always exactly four bytes longer than the value written.
            IntToBytes_NetFormate(package, 0, XmlbyteTemp.Length + lastbyte.Length);
            temp.AddRange(package);
            temp.AddRange(XmlbyteTemp);
            temp.AddRange(lastbyte);

            // The list gathers the prefix, XML and zero byte in that order; ToArray copies them
            // into one contiguous array.
            return temp.ToArray();

        }

        //拥有Xml命令和文件数据的命令包
        internal static byte[] ProtocolWork(string XmlStr, byte[] filebyte)
        {
            // Frames XML followed by raw file bytes: the length prefix, the UTF-8 XML, one zero
            // byte, then filebyte unchanged. The zero byte sits between the XML and the file data,
            // and the file bytes may themselves contain zeros.
            List<byte> temp = new List<byte>();
            byte[] package = new byte[4];
            byte[] XmlbyteTemp = System.Text.Encoding.UTF8.GetBytes(XmlStr);
            byte[] lastbyte = new byte[1];
            // The length covers the XML, the zero byte and the file. With 100 bytes of XML and a
            // 2048-byte file, 100 + 1 + 2048 = 2149, written as 00 00 08 65, and the packet is
            // 2153 bytes. An empty filebyte gives the same packet as the one-argument overload,
            // while a null filebyte throws NullReferenceException here before anything is built.
            IntToBytes_NetFormate(package, 0, XmlbyteTemp.Length+lastbyte.Length+ filebyte.Length);
            temp.AddRange(package);
            temp.AddRange(XmlbyteTemp);
            temp.AddRange(lastbyte);
            // The file bytes are copied into the list and then copied again by ToArray. At the end
            // the file content is held three times in memory: in filebyte, in the list and in the
            // returned array.
            temp.AddRange(filebyte);
            return temp.ToArray();
        }

        //转换为网络字节序
        internal static void IntToBytes_NetFormate(byte[] _dstBytes, Int32 _startIndex, Int32 _srcValue)
        {
            // Writes _srcValue most significant byte first, in big-endian network order, into four
            // consecutive slots starting at _startIndex. For 2149 (0x00000865) the bytes are 00,
            // 00, 08, 65. The array needs at least _startIndex + 4 elements; otherwise
            // IndexOutOfRangeException is thrown, possibly after some bytes have already been
            // written.
            _dstBytes[_startIndex] = (byte)(_srcValue >> 24);
            _dstBytes[_startIndex + 1] = (byte)(_srcValue >> 16);
            _dstBytes[_startIndex + 2] = (byte)(_srcValue >> 8);
            // Casting to byte keeps only the low eight bits of each shifted value. Because >> on
            // Int32 is an arithmetic shift, a negative input such as -1 yields FF FF FF FF.
            _dstBytes[_startIndex + 3] = (byte)_srcValue;
        }



    }
}
