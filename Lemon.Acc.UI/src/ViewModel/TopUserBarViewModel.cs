/*
 * Shows the signed-in user's name and avatar in the top bar, both read from the UserContext in
 * ClientEnvironment. The avatar arrives as base64 in ExtraData under HeadImg. System.Drawing
 * decodes it, it is re-encoded as PNG, and the result is loaded into a frozen WPF BitmapImage.
 */
using GalaSoft.MvvmLight;
using Lemon.Core.Client;
using Lemon.Core.Client.User;
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Lemon.Acc.UI.ViewModel
{
    public class TopUserBarViewModel : ViewModelBase
    {
        private string _userName;

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                Set(ref _userName, value);
            }
        }

        /// <summary>
        /// Unlike UserName, HeadImg raises no change notice when LoadUser replaces it.
        /// </summary>
        public BitmapImage HeadImg { get; set; }

        public TopUserBarViewModel()
        {
            LoadUser();
        }

        public void LoadUser()
        {
            var userCtx = ClientEnvironment.Get<UserContext>();
            UserName = userCtx.User.UserName;

            var headImg = Convert.FromBase64String(userCtx.User.ExtraData["HeadImg"]);
            HeadImg = ByteArrayToBitmapImage(headImg);
        }

        private BitmapImage ByteArrayToBitmapImage(byte[] array)
        {
            using (var ms = new MemoryStream(array))
            {
                using (var outStream = new MemoryStream())
                {
                    using (var bitmap = new System.Drawing.Bitmap(ms))
                    {
                        bitmap.Save(outStream, ImageFormat.Png);
                    }
                    // The decoder reads from the stream's position, which Save left at the end.
                    outStream.Position = 0;

                    BitmapImage bitImg = new BitmapImage();
                    bitImg.BeginInit();
                    // OnLoad reads the whole stream during EndInit, so the stream can be disposed
                    // when the using blocks end; Freeze then lets other threads use the image.
                    bitImg.CacheOption = BitmapCacheOption.OnLoad;
                    bitImg.StreamSource = outStream;
                    bitImg.EndInit();
                    bitImg.Freeze();
                    return bitImg;
                }
            }
        }
    }
}
