/*
 * Holds the title, texts, image and button captions for a generic message dialog, with flags that
 * tell the view whether to show each part. The constructor fills in the brand name as title, the
 * app icon and localized OK and Cancel captions. Callers then overwrite whatever they need before
 * handing the object to a view. The Has properties are computed from the plain values on every
 * read, so clearing a caption to null or empty turns that part off.
 */
using System;
using System.Windows.Media;

using JalreRio.Mvvm;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
    public class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// These defaults give a dialog with both buttons and the brand icon; CheckboxText stays
        /// null, so no checkbox appears unless a caller sets one.
        /// </summary>
        public MessageViewModel()
            : base()
        {
            Title = Brand.Instance.BrandName;
            Image = ImageResource.Instance.AppIcon48;
            ImageAltText = Brand.Instance.BrandName;
            AcceptText = UIAssets.GetString("OK");
            CancelText = UIAssets.GetString("Cancel");
            CheckboxValue = false;
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification, so a value changed after the
        /// view has read it is not announced.
        /// </summary>
        public String Title
        {
            get;
            set;
        }

        public String Instruction
        {
            get;
            set;
        }

        public String Description
        {
            get;
            set;
        }

        public String CancelText
        {
            get;
            set;
        }

        public String AcceptText
        {
            get;
            set;
        }

        public String CheckboxText
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so it can also carry an undetermined state; the constructor starts it at
        /// false.
        /// </summary>
        public Boolean? CheckboxValue
        {
            get;
            set;
        }

        public ImageSource Image
        {
            get;
            set;
        }

        public String ImageAltText
        {
            get;
            set;
        }

        /// <summary>
        /// Empty when there is no title; otherwise the title is inserted into the localized
        /// DialogTitle format string.
        /// </summary>
        public String AutomationTitle
        {
            get
            {
                if (String.IsNullOrEmpty(Title))
                {
                    return String.Empty;
                }
                return String.Format(UIAssets.GetString("DialogTitle"), Title);
            }
        }

        public Boolean HasInstruction
        {
            get
            {
                if (String.IsNullOrEmpty(Instruction))
                {
                    return false;
                }
                return true;
            }
        }

        public Boolean HasDescription
        {
            get
            {
                if (String.IsNullOrEmpty(Description))
                {
                    return false;
                }
                return true;
            }
        }

        public Boolean HasCheckbox
        {
            get
            {
                if (String.IsNullOrEmpty(CheckboxText))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Clearing AcceptText or CancelText to null or empty hides the matching button, which lets
        /// a caller show a single button.
        /// </summary>
        public Boolean HasAcceptButton
        {
            get
            {
                if (String.IsNullOrEmpty(AcceptText))
                {
                    return false;
                }
                return true;
            }
        }

        public Boolean HasCancelButton
        {
            get
            {
                if (String.IsNullOrEmpty(CancelText))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Only a null Image hides the image; ImageAltText plays no part in this test.
        /// </summary>
        public Boolean HasImage
        {
            get
            {
                return (Image == null) ? false : true;
            }
        }
    }
}
