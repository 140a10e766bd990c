/*
 * Describes one image shown as a scenario response, together with its license and attribution
 * fields. LoadFromXml reads an image element, then LoadImage turns the named file in the
 * scenario's Images folder into a texture. ToXml writes the same fields back as attributes. Fire
 * opens the ImageMenu after the delay through a coroutine hosted on the scenario manager, while
 * FireImmediately opens it at once; both do nothing unless a texture was loaded. Clone copies the
 * descriptive fields but not the texture.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace EvleNor {
    public class ImageResponse : ScriptableObject, ICloneable {
        /// <summary>
        /// When the licenseType attribute cannot be parsed, LoadFromXml falls back to Owner.
        /// </summary>
        public enum License {
            Owner, // Default
            CC_0,
            CC_BY,
            CC_BY_SA,
            CC_BY_ND,
        }
        public string imageName;
        public Texture2D image;
        /// <summary>
        /// Number of seconds Fire waits before opening the image menu.
        /// </summary>
        public float delay = 1.0f; // seconds
        public License licenseType;
        public string authorName;
        public string originalURL;
        public string derivativeNotes;

        public void LoadImage(string filename) {
            // EndsWith is case-sensitive here, so a name such as "photo.PNG" falls through to the
            // format log message.
            if (filename.EndsWith(".png") || filename.EndsWith(".jpg") || filename.EndsWith(".jpeg")) {
                string img_filepath = Globals.scenario.fullDirectory + "/Images/" + filename;

                byte[] data = File.ReadAllBytes(img_filepath);
                // Texture2D.LoadImage resizes the texture to the decoded image, so the 0 by 0
                // starting size does not matter.
                Texture2D tex = new Texture2D(0, 0, TextureFormat.RGB24, false);
                tex.LoadImage(data);

                image = tex;
                return;
            }

            // Names starting with "prescription" return silently with no texture, so Fire and
            // FireImmediately ignore them.
            if(filename.StartsWith("prescription"))
            {
                return;
            }

            Debug.Log("ImageResponse::LoadImage::Attempting to load an image file that is in the wrong format. Only JPG and PNG supported. [" + filename + "]");
        }


        #region ScenarioXMLLoader
        public XmlNode ToXml(Helpers.XmlHelper xmlOut) {
            XmlNode xml = xmlOut.CreateElement("image");

            // An empty imageName produces a bare image element with no attributes.
            if (!String.IsNullOrEmpty(imageName)) {
                xmlOut.AddAttribute(xml, "imageName", imageName);
                // "f" with the invariant culture gives two decimals and a dot separator, so 1.5
                // becomes "1.50".
                xmlOut.AddAttribute(xml, "delay", delay.ToString("f", CultureInfo.InvariantCulture));
                xmlOut.AddAttribute(xml, "licenseType", licenseType.ToString());
                xmlOut.AddAttribute(xml, "authorName", authorName);
                xmlOut.AddAttribute(xml, "originalURL", originalURL);
                xmlOut.AddAttribute(xml, "derivativeNotes", derivativeNotes);
            }

            return xml;
        }


        public void LoadFromXml(XmlNode n) {
            if (n == null) return;
            
            // Text inside the element takes precedence over the imageName attribute.
            if (!String.IsNullOrEmpty(n.InnerText)) {
                this.imageName = n.InnerText;
            } else {
                this.imageName = Helpers.XmlHelper.CheckAndSetString(n, "@imageName", true);
            }
            this.delay = Helpers.XmlHelper.CheckAndSetFloat(n, "@delay", true);
            var licenseTypeString = n.SelectSingleNode("@licenseType")?.InnerText;
            // A missing attribute gives null, and TryParse then fails, as it does for unknown
            // names, so licenseType becomes Owner.
            if (!Enum.TryParse(licenseTypeString, out this.licenseType)) {
                this.licenseType = ImageResponse.License.Owner;
            }
            this.authorName = Helpers.XmlHelper.CheckAndSetString(n, "@authorName", true);
            this.originalURL = Helpers.XmlHelper.CheckAndSetString(n, "@originalURL", true);
            this.derivativeNotes = Helpers.XmlHelper.CheckAndSetString(n, "@derivativeNotes", true);

            // The file is read during parsing, so Globals.scenario must already point at the
            // scenario's directory.
            if (!String.IsNullOrEmpty(imageName))
                LoadImage(imageName);

        }
        #endregion ScenarioXMLLoader


        public virtual void Fire() {
            if (!String.IsNullOrEmpty(imageName) && image != null) {
                ImageMenu menu = Globals.MenuGameObject.GetComponent<ImageMenu>();
                menu.imageResponse = this;
                // The coroutine runs on the scenario manager because a ScriptableObject has no
                // StartCoroutine of its own.
                Globals.scenarioManager.StartCoroutine(OpenImageDelayed(menu));
            }

        }
        public virtual void FireImmediately() {
            if (!String.IsNullOrEmpty(imageName) && image != null) {
                ImageMenu menu = Globals.MenuGameObject.GetComponent<ImageMenu>();
                menu.imageResponse = this;
                if (Menu.currentlyOpen != null) {
                    Menu.currentlyOpen.openSubMenu(menu);
                } else {
                    menu.open(true);
                }
            }
        }

        public IEnumerator OpenImageDelayed(ImageMenu menu) {
            yield return new WaitForSeconds(delay);

            // The open menu is checked after the wait, so whichever menu is open at that moment
            // decides whether the image opens as a sub-menu.
            if (Menu.currentlyOpen != null) {
                Menu.currentlyOpen.openSubMenu(menu);
            } else {
                menu.open(true);
            }
        }

        /// <summary>
        /// The texture is not copied; the clone's image stays null until LoadImage is called on it.
        /// </summary>
        public object Clone() {
            ImageResponse newImageResponse = ScriptableObject.CreateInstance<ImageResponse>();
            newImageResponse.delay = this.delay;
            newImageResponse.authorName = this.authorName.Clone() as string;
            newImageResponse.derivativeNotes = this.derivativeNotes.Clone() as string;
            newImageResponse.imageName = this.imageName.Clone() as string;
            newImageResponse.licenseType = this.licenseType;
            newImageResponse.originalURL = this.originalURL.Clone() as string;
            return newImageResponse;
        }
    }
}
