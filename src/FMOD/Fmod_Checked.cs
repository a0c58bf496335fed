/*
 * Managed signatures that FMOD calls back into for custom file I/O, nonblocking sound loads, user
 * PCM streams and system events, each returning a RESULT to the native side. Any instance handed
 * to native code must stay referenced from managed code, or the garbage collector can reclaim it
 * while FMOD still calls it.
 */
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    /*
        FMOD callback types.
    */
    #region wrapperinternal
    #endregion

    public delegate RESULT FILE_ASYNCCANCELCALLBACK        (IntPtr handle, IntPtr userdata);
    public delegate RESULT FILE_ASYNCREADCALLBACK          (IntPtr handle, IntPtr info, IntPtr userdata);
    public delegate RESULT FILE_CLOSECALLBACK              (IntPtr handle, IntPtr userdata);
    public delegate RESULT FILE_OPENCALLBACK               ([MarshalAs(UnmanagedType.LPWStr)]String name, int unicode, ref uint filesize, ref IntPtr handle, ref IntPtr userdata);
    /// <summary>
    /// bytesread is passed by ref so the callback can report how many bytes it actually read.
    /// </summary>
    public delegate RESULT FILE_READCALLBACK               (IntPtr handle, IntPtr buffer, uint sizebytes, ref uint bytesread, IntPtr userdata);
    public delegate RESULT FILE_SEEKCALLBACK               (IntPtr handle, int pos, IntPtr userdata);
    public delegate RESULT SOUND_NONBLOCKCALLBACK          (IntPtr soundraw, RESULT result);
    public delegate RESULT SOUND_PCMREADCALLBACK           (IntPtr soundraw, IntPtr data, uint datalen);
    public delegate RESULT SOUND_PCMSETPOSCALLBACK         (IntPtr soundraw, int subsound, uint position, TIMEUNIT postype);
    public delegate RESULT SYSTEM_CALLBACK                 (IntPtr systemraw, SYSTEM_CALLBACKTYPE type, IntPtr commanddata1, IntPtr commanddata2);
}
