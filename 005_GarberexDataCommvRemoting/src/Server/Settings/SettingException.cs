/*
 * Reports configuration errors with an error code, the application, host and service involved, and
 * the offending property name and value. The static constructor loads the message text for each
 * code once, from an XML table. It uses a culture-specific file in the current directory when the
 * root culture is not zh-Hans and that file exists; otherwise it uses the embedded resource.
 * Instance constructors pick the base message by code, and FullMessage and ToString add all the
 * context fields.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Threading;
using System.Globalization;

namespace Garberex.DataComm.vRemoting.Server.Settings
{
	/// <summary> 设置错误异常类型。</summary>
	/// <seealso cref="ServerErrorCode"/>
	public class SettingException : Exception
	{
		#region Property
		/// <summary>
		/// No constructor sets the three context fields. They are internal so other code in the
		/// assembly can attach them after construction, and FullMessage prints NULL for any left
		/// unset.
		/// </summary>
		internal ApplicationSetting _Application;
		/// <summary> 获取引发异常的应用程序。</summary>
		public ApplicationSetting Application
		{
			get { return _Application; }
		}

		internal HostSetting _Host;
		/// <summary> 获取引发异常的宿主。</summary>
		public HostSetting Host
		{
			get { return _Host; }
		}

		internal ServiceSetting _Service;
		/// <summary> 获取引发异常的服务。</summary>
		public ServiceSetting Service
		{
			get { return _Service; }
		}

		private ServerErrorCode _ErrorCode;
		/// <summary> 获取异常的错误代码。</summary>
		public ServerErrorCode ErrorCode
		{
			get { return _ErrorCode; }
		}

		private string _PropertyName;
		/// <summary> 获取属性名称。</summary>
		public string PropertyName
		{
			get { return _PropertyName; }
		}

		private string _PropertyValue;
		/// <summary> 获取属性值。</summary>
		public string PropertyValue
		{
			get { return _PropertyValue; }
		}
		#endregion

		#region Construction

		const string FullMessageFormat = "[ErrorCode]: {0}\r\n[Application]: {1}\r\n[Host]: {2}\r\n[ServiceSetting]: {3}\r\n[PropertyName]: {4}\r\n[PropertyValue]: {5}";
		/// <summary> 获取当前异常的完整消息。</summary>
		public string FullMessage
		{
			get
			{
				return string.Format(FullMessageFormat,
					_ErrorCode,
					_Application == null ? "NULL" : _Application.Name,
					_Host == null ? "NULL" : _Host.Name,
					_Service == null ? "NULL" : _Service.Name,
					_PropertyName ?? "NONE",
					_PropertyValue ?? "NONE");
			}
		}

		/// <summary> 为序列化构造新实例。</summary>
		internal SettingException()
		{ }
		internal SettingException(ServerErrorCode errorCode)
			: this(errorCode, null, null)
		{ }
		internal SettingException(ServerErrorCode errorCode, string propertyName)
			: this(errorCode, propertyName, null)
		{ }
		/// <summary>
		/// The ErrorCodeInfos indexer throws KeyNotFoundException if the loaded XML has no entry
		/// for this code.
		/// </summary>
		internal SettingException(ServerErrorCode errorCode, string propertyName, string propertyValue)
			: base(ErrorCodeInfos[errorCode])
		{
			_ErrorCode = errorCode;
			_PropertyName = propertyName;
			_PropertyValue = propertyValue;
		}
		#endregion

		#region Error Code Info

		private static readonly Dictionary<ServerErrorCode, string> ErrorCodeInfos;
		/// <summary>
		/// Walks up Parent until the parent's name is empty and returns that culture's name. For
		/// example, en-US has parent en, whose parent is the invariant culture with an empty name,
		/// so the result is en.
		/// </summary>
		private static string GetCultureOwnerName(CultureInfo culture)
		{
			if (string.IsNullOrEmpty(culture.Parent.Name))
				return culture.Name;
			else
				return GetCultureOwnerName(culture.Parent);
		}
		static SettingException()
		{
			XmlDocument document = new XmlDocument();
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			string CultureOwnerName = GetCultureOwnerName(culture);
			bool LoadFormFile = false;
			if (CultureOwnerName != "zh-Hans")
			{
				// For en-US this is SettingException.en.xml, resolved against the current working
				// directory rather than the assembly location.
				string fileName = "SettingException." + CultureOwnerName + ".xml";
				if (File.Exists(fileName))
				{
					document.Load(fileName);
					LoadFormFile = true;
				}
			}
			if (!LoadFormFile)
			{
				Stream stream = typeof(SettingException).Assembly.GetManifestResourceStream("Garberex.DataComm.vRemoting.Server.Settings.SettingException.xml");
				document.Load(stream);
			}

			// Every Error element needs a Code attribute naming a ServerErrorCode member.
			// Enum.Parse throws on an unknown name and Add throws on a repeated code, and either
			// one makes the type initializer fail.
			XmlNodeList nodes = document.DocumentElement.SelectNodes("Error");
			ErrorCodeInfos = new Dictionary<ServerErrorCode, string>(nodes.Count);
			foreach (XmlElement node in nodes)
			{
				string code_text = node.GetAttribute("Code");
				string info = node.InnerText;
				ErrorCodeInfos.Add((ServerErrorCode)Enum.Parse(typeof(ServerErrorCode), code_text), info);
			}
		}
		#endregion

		/// <summary>
		/// Puts the context block before the standard exception text, so logs show the code and
		/// setting names first.
		/// </summary>
		public override string ToString()
		{
			string Message = base.ToString();
			return FullMessage + "\r\n" + Message;
		}
	}
}
