/*
 * Immutable identity of one database, built from four required non-blank parts: server, service,
 * database name and GUID. GetHash runs SHA-1 over the UTF-8 bytes of the underscore-joined
 * ToString text and returns 40 lowercase hex characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlfaCore {
	public class AlfaDbSystemInfo {
		private readonly string _serverName;
		public string ServerName {
			get { return _serverName; }
		}

		private readonly string _serviceName;
		public string ServiceName {
			get { return _serviceName; }
		}

		private readonly string _dbName;
		public string DbName {
			get { return _dbName; }
		}

		private readonly string _dbGuid;
		public string DbGuid {
			get { return _dbGuid; }
		}

		public AlfaDbSystemInfo(string serverName, string serviceName, string dbName, string dbGuid) {
			// Whitespace-only values are rejected like null, and each is reported by its parameter
			// name through ArgumentNullException.
			if (String.IsNullOrWhiteSpace(serverName)) throw new ArgumentNullException("serverName");
			if (String.IsNullOrWhiteSpace(serviceName)) throw new ArgumentNullException("serviceName");
			if (String.IsNullOrWhiteSpace(dbName)) throw new ArgumentNullException("dbName");
			if (String.IsNullOrWhiteSpace(dbGuid)) throw new ArgumentNullException("dbGuid");

			_serverName = serverName;
			_serviceName = serviceName;
			_dbName = dbName;
			_dbGuid = dbGuid;
		}

		public override string ToString() {
			// Parts a, b, c and d give a_b_c_d, and underscores inside a part are not escaped.
			return String.Format("{0}_{1}_{2}_{3}", _serverName, _serviceName, _dbName, _dbGuid);
		}

		public string GetHash() {
			var bytes = Encoding.UTF8.GetBytes(ToString());

			using (var sha1 = new SHA1CryptoServiceProvider()) {
				var hashBytes = sha1.ComputeHash(bytes);

				var sb = new StringBuilder();

				foreach (var hashByte in hashBytes) {
					// The x2 format pads each byte to two digits, so 20 hash bytes always give 40
					// characters.
					sb.Append(hashByte.ToString("x2"));
				}

				return sb.ToString();
			}
		}
	}
}
