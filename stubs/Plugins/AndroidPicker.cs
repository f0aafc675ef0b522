// Stand-in for the device's photo gallery plug-in (a device, not rebuilt): browsing hands back a blank
// placeholder picture at once, through the same events the plug-in raises.
using System;
using UnityEngine;

public static class AndroidPicker
{
    public static class BrowseGallery
    {
        public const int PICTURE_SIZE = 256;

        public static void BrowseImage()
        {
            string path = "gallery/picture.png";
            AndroidPickerEventListener.Browsed(path);
            Texture2D picture = new Texture2D(PICTURE_SIZE, PICTURE_SIZE) { name = "picture" };
            AndroidPickerEventListener.Loaded(path, picture);
        }
    }
}

public static class AndroidPickerEventListener
{
    public static event Action<string> onImageBrowse;
    public static event Action<string, Texture2D> onImageLoad;

    internal static void Browsed(string path)
    {
        onImageBrowse?.Invoke(path);
    }

    internal static void Loaded(string path, Texture2D texture)
    {
        onImageLoad?.Invoke(path, texture);
    }
}
