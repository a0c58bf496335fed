/*
 * Wraps a Lidgren NetConnection with per-connection status, initialization flag, user name and
 * optional message encryption. Encryption comes either from the settings provider at construction,
 * with a freshly generated key, or later from SetEncryption with a supplied key. EncryptMessage
 * and DecryptMessage pass messages through unchanged until IsEncrypted is true.
 */
using Lidgren.Network;

namespace TE
{
	public class NetworkConnectionInfo
	{
		private INetworkSettingsProvider settings;

		public NetworkConnectionInfo(NetConnection lowLevelConnection, INetworkSettingsProvider settings)
			: this(lowLevelConnection, settings, false)
		{
			LowLevelConnection = lowLevelConnection;
			this.settings = settings;

			IsEncrypted = settings.IsEncrypted;
			if (IsEncrypted)
			{
				EncryptionKey = settings.GenerateEncryptionKey();
				Encryption = settings.CreateEncryptionObject(EncryptionKey);
			}
		}

		/// <summary>
		/// When dontUseSettingsEncryption is true, IsEncrypted stays false and Encryption and
		/// EncryptionKey stay null until SetEncryption is called.
		/// </summary>
		public NetworkConnectionInfo(NetConnection lowLevelConnection, INetworkSettingsProvider settings, bool dontUseSettingsEncryption)
		{
			LowLevelConnection = lowLevelConnection;
			this.settings = settings;

			if (!dontUseSettingsEncryption)
			{
				IsEncrypted = settings.IsEncrypted;
				if (IsEncrypted)
				{
					EncryptionKey = settings.GenerateEncryptionKey();
					Encryption = settings.CreateEncryptionObject(EncryptionKey);
				}
			}
		}

		public NetConnection LowLevelConnection { get; private set; }
		public NetworkConnectionStatus Status { get; set; }
		public bool IsInitialized { get; set; }

		public bool IsEncrypted { get; private set; }
		public NetEncryption Encryption { get; private set; }
		public string EncryptionKey { get; private set; }

		public string UserName { get; set; }

		/// <summary>
		/// Always turns encryption on and replaces any earlier key and encryption object; it relies
		/// on the settings provider given at construction being non-null.
		/// </summary>
		public void SetEncryption(string key)
		{
			IsEncrypted = true;
			EncryptionKey = key;
			Encryption = settings.CreateEncryptionObject(key);
		}

		public void EncryptMessage(NetOutgoingMessage msg)
		{
			if (IsEncrypted)
				msg.Encrypt(Encryption);
		}

		public void DecryptMessage(NetIncomingMessage msg)
		{
			if (IsEncrypted)
				msg.Decrypt(Encryption);
		}
	}
}
