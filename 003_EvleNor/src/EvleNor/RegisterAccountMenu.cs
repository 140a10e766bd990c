/*
 * Collects registration details through UI field setters, checks them locally, and on success
 * sends a player registration request to the web server with the simulation ID. The response
 * handler either runs the optional caller callback and closes the menu, or shows the server's
 * message in the feedback text. The setters only store values; RegisterAccount is where they are
 * read and passed to ValidateUser.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace EvleNor
{
    public class RegisterAccountMenu : Menu
    {
       

        #region user fields
        string username = "";
    	string email = "";
    	string password = "";
    	string repassword = "";
        #endregion

        public Text feedbackText;
        string feedback = "";
        string firstName = "", lastName = "";

        /// <summary>
        /// Set only after validation passes and called from OnRegistrationResponse when the server
        /// reports success.
        /// </summary>
        protected RegisterAccountMenu.OnRegister onRegisterCallback;

        private RegisterPlayerRequest registerPlayerRequest;

        public delegate void OnRegister();

        /// <summary>
        /// Rules are checked in a fixed order and the first failure writes its message to the
        /// feedback label and returns false: empty username, first name or last name, email format,
        /// allowed characters in the three names, password length, then password match.
        /// </summary>
        bool ValidateUser(string uName, string fName, string lName, string e, string pass1, string pass2)
        {

            if (uName.Length == 0)
            {
                SetFeedback("You must enter a username.");
                return false;
            }
            if (fName.Length == 0)
            {
                SetFeedback("You must enter a first name");
                return false;
            }
            if (lName.Length == 0)
            {
                SetFeedback("You must enter a last name");
                return false;
            }

            Regex r = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
            if (!r.Match(e).Success)
            {
                SetFeedback("You must enter a valid email address.");
                return false;
            }

            // This pattern is anchored at both ends, so the whole input must consist of allowed characters.
            r = new Regex(@"\A[-a-zA-Z0-9_]+\z");
            // A dot or space fails here, so username "a.b" is rejected even with a valid email.
            if (!r.Match(uName).Success)
            {
                SetFeedback("Your username can only have alphanumeric characters and dashes.");
                return false;
            }
            if (!r.Match(fName).Success)
            {
                SetFeedback("Your first name can only have alphanumeric characters and dashes");
                return false;
            }
            if (!r.Match(lName).Success)
            {
                SetFeedback("Your last name can only have alphanumeric characters and dashes");
                return false;
            }

            // Five characters is the minimum; "abcd" is rejected.
            if (pass1.Length < 5)
            {
                SetFeedback("Your password must be at least 5 characters.");
                return false;
            }

            if (pass1 != pass2)
            {
                SetFeedback("Your two passwords do not match.");
                return false;
            }

            return true;


        }

        public void ClearUserDetails()
        {
            username = "";
            email = "";
            password = "";
            repassword = "";
            SetFeedback("");
            registerPlayerRequest = null;
        }
        public void SetUsername(string u)
        {
            username = u;
        }
        public void SetPassword(string p)
        {
            password = p;
        }
        public void SetRepassword(string p)
        {
            repassword = p;
        }
        public void SetEmail(string e)
        {
            email = e;
        }
        public void SetFirstName(string n)
        {
            firstName = n;
        }
        public void SetLastName(string n)
        {
            lastName = n;
        }

        /// <summary>
        /// Parameterless entry point for UI event wiring, marked so that unused-code analysis skips
        /// it; it registers without a callback.
        /// </summary>
        [UsedImplicitly]
        public void RegisterAccount()
        {
            RegisterAccount(null);
        }

        public void RegisterAccount( RegisterAccountMenu.OnRegister callback )
        {
            // Clearing the request and feedback first means a failed validation leaves no stale
            // request or message from an earlier attempt.
            registerPlayerRequest = null;
            SetFeedback("");
            if (ValidateUser(username, firstName, lastName, email, password, repassword))
            {
                onRegisterCallback = callback;
                // The password and names go to the request as entered; OnRegistrationResponse
                // receives the status and message.
                registerPlayerRequest = RegisterPlayerRequest.Create(Globals.webserverManager.ApiCallBaseUrl, username, firstName, lastName, email, password, Globals.webserverManager.simulationID, OnRegistrationResponse);
                WebserverManager.RunWebRequest(registerPlayerRequest);
            }
            else
            {
                Debug.Log("New player details did not validate! " + feedback);
            }

        }

        void OnRegistrationResponse(long status, string responseMessage)
        {
            // Any status from 200 to 300 inclusive counts as success; 201 runs the callback and
            // closes the menu, while 400 shows the server's message.
            if (status >= 200 && status <= 300)
            {
                Debug.Log("Register request returned with " + status);
                if( null != onRegisterCallback )
                    onRegisterCallback();

                close( true, false );
            }
            else
            {
                Debug.Log("Register request returned with " + status);
                SetFeedback(responseMessage);
            }
        }
        
        /// <summary>
        /// feedback is kept even without a label so that RegisterAccount can log the reason a
        /// validation failed.
        /// </summary>
        public void SetFeedback(string f)
        {
            feedback = f;
            if(feedbackText!=null)
                feedbackText.text = f;
        }
    }
}
