/*
 * Holds one signed-in user's name, optional email, session id and email-confirmation flag, all
 * filled in by the single constructor.
 */
using JetBrains.Annotations;

namespace DefaultNamespace {
	public class AuthenticationInfo {
		[CanBeNull] public string email;
		public string sessionId;
		public string username;
		public bool confirmedEmail;

		public AuthenticationInfo(string username, string email, string sessionId, bool confirmedEmail) {
			this.email = email;
			this.sessionId = sessionId;
			this.username = username;
			this.confirmedEmail = confirmedEmail;
		}
	}
}
