/*
 * Shows a live preview from the phone's primary camera and stores one captured photo as a LINQ to
 * SQL Binary in GlobalVariables.capturedPhoto. OnNavigatedTo creates the PhotoCamera, hooks its
 * capture event and the static hardware shutter-key events, and paints the preview through
 * viewfinderBrush. OnNavigatingFrom unhooks those events and disposes the camera. Half-pressing
 * the shutter key focuses, pressing it captures and releasing it cancels focus, while tapping the
 * viewfinder focuses and captures in one step. The capture handler reads the whole image stream
 * into memory and marshals its status text onto the UI thread through the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Devices;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.Windows.Media.Imaging;
using System.Data.Linq;
using PersonalBudget.Localization;

namespace PersonalBudget
{
    public partial class Camerapage : PhoneApplicationPage
    {
        // Constructor
        public Camerapage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stays null when the device has no primary camera, so every shutter and tap handler
        /// checks it before touching the camera.
        /// </summary>
        PhotoCamera cam;

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (Microsoft.Devices.Camera.IsCameraTypeSupported(CameraType.Primary))
            {
                cam = new PhotoCamera(CameraType.Primary);
                cam.CaptureImageAvailable += new EventHandler<ContentReadyEventArgs>(cam_CaptureImageAvailable);
                CameraButtons.ShutterKeyHalfPressed += CameraButtons_ShutterKeyHalfPressed;
                CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;
                CameraButtons.ShutterKeyReleased += CameraButtons_ShutterKeyReleased;
                viewfinderTransform.Rotation = 90;
                viewfinderBrush.SetSource(cam);
            }
            else
            {
                // In this branch no camera is created and no shutter events are hooked, so the
                // page only shows the message.
                txtMessage.Text = AppResources.CAMERA_IS_NOT_AVAILABLE;
            }
        }

        private void CameraButtons_ShutterKeyReleased(object sender, EventArgs e)
        {
            if (cam == null) return;

            // Any exception from the camera is dropped here without feedback to the user, as in
            // the other two shutter-key handlers.
            try
            {
                cam.CancelFocus();
            }
            catch (Exception)
            { }
        }

        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            if (cam == null) return;

            try
            {
                // Picks the first entry of AvailableResolutions before every capture; First throws
                // on an empty list, and the catch below absorbs that.
                cam.Resolution = cam.AvailableResolutions.First<Size>();
                cam.CaptureImage();
            }
            catch (Exception)
            { }
        }

        private void CameraButtons_ShutterKeyHalfPressed(object sender, EventArgs e)
        {
            if (cam == null) return;

            try
            {
                cam.Focus();
            }
            catch (Exception)
            { }
        }

        // Cleanup
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (cam != null)
            {
                // Releases the camera on leaving the page so that other pages and apps can use it,
                // and unhooks the static shutter events that OnNavigatedTo hooks again.
                CameraButtons.ShutterKeyHalfPressed -= CameraButtons_ShutterKeyHalfPressed;
                CameraButtons.ShutterKeyPressed -= CameraButtons_ShutterKeyPressed;
                CameraButtons.ShutterKeyReleased -= CameraButtons_ShutterKeyReleased;
                cam.Dispose();
            }
        }

        private void cam_CaptureImageAvailable(object sender, ContentReadyEventArgs e)
        {
            // Both status texts are posted through the dispatcher and run in order, so the saving
            // message always precedes the saved one.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                txtMessage.Text = AppResources.CAMERA_SAVING;
            });

            BinaryReader reader = new BinaryReader(e.ImageStream);
            // Reads Length bytes in one call; closing the reader afterwards also closes
            // e.ImageStream.
            byte[] rawBytes = reader.ReadBytes((int)e.ImageStream.Length);
            Binary data = new Binary(rawBytes);
            reader.Close();
            reader.Dispose();

            // Overwrites any earlier photo, so only the most recent capture is kept.
            GlobalVariables.capturedPhoto = data;

            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                txtMessage.Text = AppResources.CAMERA_PHOTO_SAVED;
            });
        }

        /// <summary>
        /// Performs the same read as the capture handler but returns the Binary to the caller
        /// instead of storing it; it also closes the event's image stream.
        /// </summary>
        public static Binary ConvertToBytes(ContentReadyEventArgs e)
        {
            BinaryReader reader = new BinaryReader(e.ImageStream);
            byte[] rawBytes = reader.ReadBytes((int)e.ImageStream.Length);
            Binary data = new Binary(rawBytes);
            reader.Close();
            reader.Dispose();

            return data;
        }

        private void viewfinder_Tapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Ensure that there is a camera and that it is not already capturing an image.
            if (cam != null)
            {
                try
                {
                    // Unlike the shutter-key path, focus and capture are requested together, and
                    // any failure's message is shown in txtMessage through the dispatcher.
                    cam.Resolution = cam.AvailableResolutions.First<Size>();
                    cam.Focus();
                    cam.CaptureImage();

                }
                catch (Exception ex)
                {
                    {
                        this.Dispatcher.BeginInvoke(() =>
                        {
                            txtMessage.Text = ex.Message;
                        });
                    }
                }
            }
        }
    }
}
