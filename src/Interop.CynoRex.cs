/*
 * Declares the managed COM bindings for a video capture component: interfaces that mirror the
 * component's dual interfaces, creatable class wrappers, the enums it uses, and the plumbing for
 * its connection-point events. Each pair of a CoClass interface and a matching class lets C# code
 * write `new VideoCapture()`, which creates the COM object and hands back a reference typed as the
 * interface. Most objects exchange settings as XML text through GetConfigXml and SetConfigXml.
 * VideoCapture events travel from the component to a sink object per handler, which the event
 * provider registers and removes through an IConnectionPoint it finds on the capture object and
 * caches.
 */
namespace CynoRex
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Declares no members, so managed code can only hold a frame as an opaque COM reference, as
    /// received from GetCurrentFrame or the FrameReceived event.
    /// </summary>
    [ComImport, Guid("8DB0EFD4-1001-4D67-9A1F-4E366E27F2DA"), TypeLibType(0x10C0)]
    public interface FrameImage
    {
    }

    /// <summary>
    /// Exposes only the camera's XML configuration; every extern method here is carried out by the
    /// runtime calling into the COM object.
    /// </summary>
    [ComImport, Guid("4911A3C2-B16C-473D-9804-3C1E83E882A0"), TypeLibType(0x10C0)]
    public interface IIPCamera
    {
        /// <summary>
        /// The component returns a BSTR, and the marshaler copies it into a managed string before
        /// freeing it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    /// <summary>
    /// TypeLibType 0x10C0 marks the interface as dual, nonextensible and dispatchable, so every
    /// argument must stay an automation type.
    /// </summary>
    [Guid("39A5483D-152C-4628-80D6-28DC92F97751"), ComImport, TypeLibType(0x10C0)]
    public interface IImageOverlay
    {
        /// <summary>
        /// Width, Height and Stride are passed as plain 32-bit integers beside the array, so they
        /// have to describe the array's layout consistently.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void SetImageBufferRGBA([In] Array buffer, int Width, int Height, int Stride);
        /// <summary>
        /// PixelFormat crosses as the integer value of the enum member, so the enum numbering has
        /// to match the component's.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void AllocImageBuffer(int Width, int Height, PixelFormatEnum PixelFormat);
        /// <summary>
        /// The buffer comes back as a 64-bit integer rather than an object reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void GetImageBuffer(out long buffer);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void SetImageBufferUpdated();
    }

    [ComImport, Guid("96DD6AF2-3802-43BF-A159-09BBA412FAFE"), TypeLibType(0x10C0)]
    public interface IMotionZone
    {
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    /// <summary>
    /// Add and Remove take the MotionZone CoClass interface, so a zone built with `new
    /// MotionZone()` can be passed straight in.
    /// </summary>
    [ComImport, Guid("0970CF50-678B-4E7F-A686-25F32D433072"), TypeLibType(0x10C0)]
    public interface IMotionZoneCollection
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void Add([MarshalAs(UnmanagedType.Interface)] MotionZone zone);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([MarshalAs(UnmanagedType.Interface)] MotionZone zone);
        /// <summary>
        /// RemoveAt identifies the zone by an integer position rather than by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void RemoveAt(int index);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        void Clear();
    }

    [ComImport, Guid("6804FF4B-913B-4B82-A761-5CCAF6650205"), TypeLibType(0x10C0)]
    public interface IOutputVideoFile
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    /// <summary>
    /// Overlays are passed as raw IUnknown, so any COM object, such as an ImageOverlay, can be
    /// added without a shared overlay interface.
    /// </summary>
    [ComImport, Guid("95817658-0CDA-4B86-AC88-54591E232068"), TypeLibType(0x10C0)]
    public interface IOverlayCollection
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void Add([MarshalAs(UnmanagedType.IUnknown)] object overlay);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void Remove([MarshalAs(UnmanagedType.IUnknown)] object overlay);
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        void RemoveAt(int index);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        void Clear();
    }

    /// <summary>
    /// Shares its GUID with IIPCamera and names IPCameraClass as its CoClass, which is what makes
    /// `new IPCamera()` compile to creating that class.
    /// </summary>
    [ComImport, Guid("4911A3C2-B16C-473D-9804-3C1E83E882A0"), CoClass(typeof(IPCameraClass))]
    public interface IPCamera : IIPCamera
    {
    }

    /// <summary>
    /// ClassInterfaceType.None gives the class no class interface of its own, so callers reach it
    /// only through IIPCamera/IPCamera; each extern member keeps the same DispId as its interface
    /// method.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("9EC20369-0FDC-431C-858B-8EFAA2D889F4"), ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class IPCameraClass : IIPCamera, IPCamera
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    /// <summary>
    /// Covers capture control, XML configuration, overlay refresh, frame access and buffer sharing;
    /// the events are declared separately in _IVideoCaptureEvents.
    /// </summary>
    [ComImport, Guid("9CA41286-ED2E-456B-9A5C-164717A84DF9"), TypeLibType(0x10C0)]
    public interface IVideoCapture
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
        void StartCapture();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void StopCapture();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        void UpdateOverlays();
        /// <summary>
        /// The frame comes back through an out parameter as a FrameImage interface reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10)]
        void GetCurrentFrame([MarshalAs(UnmanagedType.Interface)] out FrameImage frame);
        /// <summary>
        /// Name is the only input and crosses as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)]
        void ShareImageBuffer([MarshalAs(UnmanagedType.BStr)] string Name);
    }

    /// <summary>
    /// Both settings are passed as BSTR strings and no value comes back.
    /// </summary>
    [ComImport, Guid("CBC37783-5C75-475B-8611-93C9CA7BD3EC"), TypeLibType(0x10C0)]
    public interface IVideoCaptureUtils
    {
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void SetTraceFile([MarshalAs(UnmanagedType.BStr)] string traceFileName);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void SetDeveloperLicenseKey([MarshalAs(UnmanagedType.BStr)] string licenseKey);
    }

    /// <summary>
    /// MakeCopy hands back a second device through an out parameter typed as the VideoDevice
    /// CoClass interface.
    /// </summary>
    [ComImport, TypeLibType(0x10C0), Guid("8A40EA7D-692C-40EE-9258-6436D1724739")]
    public interface IVideoDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        void ShowProperties();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        void MakeCopy([MarshalAs(UnmanagedType.Interface)] out VideoDevice copy);
    }

    /// <summary>
    /// The control's only member here is UpdateOverlays; it has no XML configuration methods.
    /// </summary>
    [TypeLibType(0x10C0), Guid("32FBD980-57C3-416B-810C-E8A8FAF3B248"), ComImport]
    public interface IVideoDisplayControl
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        void UpdateOverlays();
    }

    [Guid("70AF59AC-483A-4935-B493-833D39869646"), TypeLibType(0x10C0), ComImport]
    public interface IVideoFile
    {
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    [ComImport, Guid("39A5483D-152C-4628-80D6-28DC92F97751"), CoClass(typeof(ImageOverlayClass))]
    public interface ImageOverlay : IImageOverlay
    {
    }

    /// <summary>
    /// The four extern members forward to the COM object with the same DispIds as IImageOverlay.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("88F1B1E3-CBE5-4FD5-BF16-FEAA4ABB6082"), ComImport]
    public class ImageOverlayClass : IImageOverlay, ImageOverlay
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void SetImageBufferRGBA([In] Array buffer, int Width, int Height, int Stride);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AllocImageBuffer(int Width, int Height, PixelFormatEnum PixelFormat);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void GetImageBuffer(out long buffer);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern void SetImageBufferUpdated();
    }

    [ComImport, Guid("96DD6AF2-3802-43BF-A159-09BBA412FAFE"), CoClass(typeof(MotionZoneClass))]
    public interface MotionZone : IMotionZone
    {
    }

    /// <summary>
    /// Creatable class behind MotionZone; it is the type actually instantiated by `new
    /// MotionZone()`.
    /// </summary>
    [Guid("F1F1FD36-F01B-440E-8149-47DDDFBB614C"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, ClassInterface(ClassInterfaceType.None)]
    public class MotionZoneClass : IMotionZone, MotionZone
    {
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern void SetConfigXml([MarshalAs(UnmanagedType.BStr), In] string configXml);
    }

    [ComImport, Guid("0970CF50-678B-4E7F-A686-25F32D433072"), CoClass(typeof(MotionZoneCollectionClass))]
    public interface MotionZoneCollection : IMotionZoneCollection
    {
    }

    /// <summary>
    /// Creatable class behind MotionZoneCollection; its four methods keep the DispIds of
    /// IMotionZoneCollection.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, ClassInterface(ClassInterfaceType.None), Guid("23B5181A-9C39-462A-AF40-034A4532A287")]
    public class MotionZoneCollectionClass : IMotionZoneCollection, MotionZoneCollection
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Add([MarshalAs(UnmanagedType.Interface)] MotionZone zone);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void Remove([MarshalAs(UnmanagedType.Interface)] MotionZone zone);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void RemoveAt(int index);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern void Clear();
    }

    [ComImport, Guid("6804FF4B-913B-4B82-A761-5CCAF6650205"), CoClass(typeof(OutputVideoFileClass))]
    public interface OutputVideoFile : IOutputVideoFile
    {
    }

    /// <summary>
    /// Creatable class behind OutputVideoFile, carrying only the two XML configuration methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("72480A5A-EBA2-41C3-8104-F6D369F4036F"), ComImport]
    public class OutputVideoFileClass : IOutputVideoFile, OutputVideoFile
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    [ComImport, Guid("95817658-0CDA-4B86-AC88-54591E232068"), CoClass(typeof(OverlayCollectionClass))]
    public interface OverlayCollection : IOverlayCollection
    {
    }

    /// <summary>
    /// Creatable class behind OverlayCollection; Add and Remove take the overlay as an IUnknown
    /// object.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("9479C137-135E-467D-9360-471E37E25D0E"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class OverlayCollectionClass : IOverlayCollection, OverlayCollection
    {
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Add([MarshalAs(UnmanagedType.IUnknown)] object overlay);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Remove([MarshalAs(UnmanagedType.IUnknown)] object overlay);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern void RemoveAt(int index);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern void Clear();
    }

    /// <summary>
    /// Values are sent to the component as their integers, so renumbering a member changes the
    /// format the component receives; PIXFMT_NONE is the 0 that default(PixelFormatEnum) yields.
    /// </summary>
    public enum PixelFormatEnum
    {
        PIXFMT_NONE = 0,
        PIXFMT_GRAYSCALE = 1,
        PIXFMT_RGB24 = 2,
        PIXFMT_RGBA = 3,
        PIXFMT_YUV420 = 4,
        PIXFMT_BGR24 = 5,
        PIXFMT_BGRA = 6
    }

    /// <summary>
    /// No member has the value 0, so default(RateControlModeEnum) is 0, which matches neither
    /// RATECTRL_CBR (1) nor RATECTRL_VBR (2).
    /// </summary>
    public enum RateControlModeEnum
    {
        RATECTRL_CBR = 1,
        RATECTRL_VBR = 2
    }

    /// <summary>
    /// Inheriting _IVideoCaptureEvents_Event puts FrameReceived, StateChanged and Error directly on
    /// VideoCapture, and their add and remove are routed to the event provider.
    /// </summary>
    [ComImport, Guid("9CA41286-ED2E-456B-9A5C-164717A84DF9"), CoClass(typeof(VideoCaptureClass))]
    public interface VideoCapture : IVideoCapture, _IVideoCaptureEvents_Event
    {
    }

    /// <summary>
    /// The ComSourceInterfaces string is a list of source interface names ended by a double null,
    /// here a single entry naming _IVideoCaptureEvents.
    /// </summary>
    [Guid("921C1241-1FA6-4928-B3C0-3DF9232349F9"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, ComSourceInterfaces("CynoRex._IVideoCaptureEvents\0\0")]
    public class VideoCaptureClass : IVideoCapture, VideoCapture, _IVideoCaptureEvents_Event
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StartCapture();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void StopCapture();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(9)]
        public virtual extern void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetConfigXml([MarshalAs(UnmanagedType.BStr), In] string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(15)]
        public virtual extern void UpdateOverlays();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x10)]
        public virtual extern void GetCurrentFrame([MarshalAs(UnmanagedType.Interface)] out FrameImage frame);
        [DispId(0x12), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ShareImageBuffer([MarshalAs(UnmanagedType.BStr)] string Name);
        /// <summary>
        /// The event accessors are extern, so subscribing on the class is handled by the runtime
        /// and its event provider instead of by code here.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _IVideoCaptureEvents_FrameReceivedEventHandler FrameReceived;
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _IVideoCaptureEvents_StateChangedEventHandler StateChanged;
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _IVideoCaptureEvents_ErrorEventHandler Error;
    }

    /// <summary>
    /// Numbering starts at 1, so a zero VideoCaptureStateEnum, such as a default value, names no
    /// state.
    /// </summary>
    public enum VideoCaptureStateEnum
    {
        VCS_Stopped = 1,
        VCS_Started = 2,
        VCS_Starting = 3,
        VCS_Stopping = 4
    }

    [ComImport, Guid("CBC37783-5C75-475B-8611-93C9CA7BD3EC"), CoClass(typeof(VideoCaptureUtilsClass))]
    public interface VideoCaptureUtils : IVideoCaptureUtils
    {
    }

    /// <summary>
    /// Creatable class behind VideoCaptureUtils, forwarding both setters with their interface
    /// DispIds.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None), Guid("0653A7C2-9541-43DD-840B-1C6D7A66A40D")]
    public class VideoCaptureUtilsClass : IVideoCaptureUtils, VideoCaptureUtils
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void SetTraceFile([MarshalAs(UnmanagedType.BStr)] string traceFileName);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void SetDeveloperLicenseKey([MarshalAs(UnmanagedType.BStr)] string licenseKey);
    }

    [ComImport, Guid("8A40EA7D-692C-40EE-9258-6436D1724739"), CoClass(typeof(VideoDeviceClass))]
    public interface VideoDevice : IVideoDevice
    {
    }

    /// <summary>
    /// Creatable class behind VideoDevice; MakeCopy's out parameter is typed as the VideoDevice
    /// interface, not this class.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport, ClassInterface(ClassInterfaceType.None), Guid("2989DBF3-E379-478E-8E20-7C5EA35163E6")]
    public class VideoDeviceClass : IVideoDevice, VideoDevice
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        public virtual extern void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void ShowProperties();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(13)]
        public virtual extern void MakeCopy([MarshalAs(UnmanagedType.Interface)] out VideoDevice copy);
    }

    [ComImport, Guid("32FBD980-57C3-416B-810C-E8A8FAF3B248"), CoClass(typeof(VideoDisplayControlClass))]
    public interface VideoDisplayControl : IVideoDisplayControl, _IVideoDisplayControlEvents_Event
    {
    }

    /// <summary>
    /// FControl flags the type as a control in addition to being creatable, and the class sources
    /// _IVideoDisplayControlEvents.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), Guid("36C6D1BE-DF51-4A4D-B1F0-2D8422FAB6A7"), ComImport, ComSourceInterfaces("CynoRex._IVideoDisplayControlEvents\0\0"), ClassInterface(ClassInterfaceType.None)]
    public class VideoDisplayControlClass : IVideoDisplayControl, VideoDisplayControl, _IVideoDisplayControlEvents_Event
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern void UpdateOverlays();
    }

    [ComImport, Guid("70AF59AC-483A-4935-B493-833D39869646"), CoClass(typeof(VideoFileClass))]
    public interface VideoFile : IVideoFile
    {
    }

    /// <summary>
    /// Creatable class behind VideoFile, with the same two XML configuration methods as IVideoFile.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), Guid("2163EDF7-77E3-4A3A-9226-ED6B73906233"), TypeLibType(TypeLibTypeFlags.FCanCreate), ComImport]
    public class VideoFileClass : IVideoFile, VideoFile
    {
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetConfigXml([MarshalAs(UnmanagedType.BStr)] out string configXml);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        public virtual extern void SetConfigXml([In, MarshalAs(UnmanagedType.BStr)] string configXml);
    }

    /// <summary>
    /// Dispatch-only source interface: the component calls these methods on each advised sink
    /// through IDispatch, choosing the method by DispId, so the ids 1 to 3 have to stay attached to
    /// the right methods.
    /// </summary>
    [Guid("10C557EE-EC68-4330-BF7D-BD990F85ED1E"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IVideoCaptureEvents
    {
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void FrameReceived([MarshalAs(UnmanagedType.Interface)] VideoCapture vidCap, [MarshalAs(UnmanagedType.Interface)] FrameImage frame);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(2)]
        void StateChanged([MarshalAs(UnmanagedType.Interface)] VideoCapture vidCap, VideoCaptureStateEnum State);
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Error([MarshalAs(UnmanagedType.Interface)] VideoCapture vidCap, int errorCode);
    }

    /// <summary>
    /// ComVisible(false) keeps the handler delegate out of COM; the component calls the sink, and
    /// only the sink calls this delegate.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IVideoCaptureEvents_ErrorEventHandler([MarshalAs(UnmanagedType.Interface)] VideoCapture vidCap, int errorCode);

    /// <summary>
    /// ComEventInterface pairs the source interface with the provider type, so the runtime builds a
    /// _IVideoCaptureEvents_EventProvider for the COM object whenever VideoCapture events are added
    /// or removed.
    /// </summary>
    [ComEventInterface(typeof(_IVideoCaptureEvents), typeof(_IVideoCaptureEvents_EventProvider)), ComVisible(false)]
    public interface _IVideoCaptureEvents_Event
    {
        event _IVideoCaptureEvents_FrameReceivedEventHandler FrameReceived;
        event _IVideoCaptureEvents_StateChangedEventHandler StateChanged;
        event _IVideoCaptureEvents_ErrorEventHandler Error;
    }

    /// <summary>
    /// Turns managed event subscriptions into connection-point registrations, creating one sink and
    /// one cookie for each handler added.
    /// </summary>
    internal sealed class _IVideoCaptureEvents_EventProvider : _IVideoCaptureEvents_Event
    {
        /// <summary>
        /// Set once from the event source; it is only used to look up the connection point.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Null until the first handler is advised and again after the last one is removed, so the
        /// lookup and release follow the number of live sinks.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Holds one sink per advised handler, in subscription order, and is read and changed only
        /// while the provider is locked.
        /// </summary>
        private System.Collections.Generic.List<_IVideoCaptureEvents_SinkHelper> m_aEventSinkHelpers = new System.Collections.Generic.List<_IVideoCaptureEvents_SinkHelper>();

        /// <summary>
        /// The cast throws InvalidCastException if the source object does not implement
        /// IConnectionPointContainer.
        /// </summary>
        public _IVideoCaptureEvents_EventProvider(object eventSource)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)eventSource;
        }

        private void Advise(Delegate handler, _IVideoCaptureEvents_SinkHelper sink)
        {
            // A null handler is ignored, so the sink built for it by the caller is simply
            // discarded and no connection is made.
            if (handler == null) return;
            lock (this)
            {
                // The connection point is looked up only when none is cached, using the GUID of
                // _IVideoCaptureEvents as the interface id.
                if (m_ConnectionPoint == null)
                {
                    Guid iid = typeof(_IVideoCaptureEvents).GUID;
                    m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
                }
                // Every handler gets its own registration: adding two FrameReceived handlers makes
                // two Advise calls, two cookies and two list entries.
                m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
                // The sink is recorded only after Advise returns; if Advise throws, the list does
                // not change.
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// held selects from a sink the delegate field that belongs to the event being removed, so
        /// one method serves all three events.
        /// </summary>
        private void Unadvise(Delegate handler, Func<_IVideoCaptureEvents_SinkHelper, Delegate> held)
        {
            if (handler == null) return;
            lock (this)
            {
                // Sinks of other events return null from held and never match a non-null handler;
                // if the same handler was added twice, the first of its sinks is removed.
                int index = m_aEventSinkHelpers.FindIndex(sink => held(sink) == handler);
                // Removing a handler that was never added, or was already removed, changes
                // nothing.
                if (index < 0) return;
                // The cookie saved by Advise tells the connection point which registration to
                // drop.
                m_ConnectionPoint.Unadvise(m_aEventSinkHelpers[index].m_dwCookie);
                m_aEventSinkHelpers.RemoveAt(index);
                // While any sink is still registered, the connection point is kept for reuse.
                if (m_aEventSinkHelpers.Count > 0) return;
                // After the last sink goes, the connection point is released and cleared, so the
                // next Advise looks it up again; for example, adding A and B and then removing
                // both releases it on the second removal.
                Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
            }
        }

        /// <summary>
        /// FrameReceived, StateChanged and Error differ only in which sink field holds the handler
        /// and which field is read back on removal.
        /// </summary>
        public event _IVideoCaptureEvents_FrameReceivedEventHandler FrameReceived
        {
            add { Advise(value, new _IVideoCaptureEvents_SinkHelper { m_FrameReceivedDelegate = value }); }
            remove { Unadvise(value, sink => sink.m_FrameReceivedDelegate); }
        }

        public event _IVideoCaptureEvents_StateChangedEventHandler StateChanged
        {
            add { Advise(value, new _IVideoCaptureEvents_SinkHelper { m_StateChangedDelegate = value }); }
            remove { Unadvise(value, sink => sink.m_StateChangedDelegate); }
        }

        public event _IVideoCaptureEvents_ErrorEventHandler Error
        {
            add { Advise(value, new _IVideoCaptureEvents_SinkHelper { m_ErrorDelegate = value }); }
            remove { Unadvise(value, sink => sink.m_ErrorDelegate); }
        }
    }

    [ComVisible(false)]
    public delegate void _IVideoCaptureEvents_FrameReceivedEventHandler([MarshalAs(UnmanagedType.Interface)] VideoCapture vidCap, [MarshalAs(UnmanagedType.Interface)] FrameImage frame);

    /// <summary>
    /// Every sink receives calls for all three event methods, but the provider fills just one
    /// delegate field, so the other two calls do nothing.
    /// </summary>
    public sealed class _IVideoCaptureEvents_SinkHelper : _IVideoCaptureEvents
    {
        public _IVideoCaptureEvents_FrameReceivedEventHandler m_FrameReceivedDelegate;
        public _IVideoCaptureEvents_StateChangedEventHandler m_StateChangedDelegate;
        public _IVideoCaptureEvents_ErrorEventHandler m_ErrorDelegate;
        /// <summary>
        /// Written by IConnectionPoint.Advise and read back by Unadvise to end this sink's
        /// registration.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// The null check lets a sink made for another event ignore frame notifications.
        /// </summary>
        public void FrameReceived(VideoCapture vidCap, FrameImage frame)
        {
            m_FrameReceivedDelegate?.Invoke(vidCap, frame);
        }

        /// <summary>
        /// Forwards the state only when this sink was made for StateChanged.
        /// </summary>
        public void StateChanged(VideoCapture vidCap, VideoCaptureStateEnum State)
        {
            m_StateChangedDelegate?.Invoke(vidCap, State);
        }

        /// <summary>
        /// Forwards the error code only when this sink was made for Error.
        /// </summary>
        public void Error(VideoCapture vidCap, int errorCode)
        {
            m_ErrorDelegate?.Invoke(vidCap, errorCode);
        }
    }

    [ComVisible(false)]
    public delegate void _IVideoCaptureEvents_StateChangedEventHandler([MarshalAs(UnmanagedType.Interface)] VideoCapture vidCap, VideoCaptureStateEnum State);

    /// <summary>
    /// The display control's source interface declares no methods, so it has no event ids to
    /// dispatch.
    /// </summary>
    [Guid("BA014869-4C08-4B53-87F2-735396BFB3B0"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IVideoDisplayControlEvents
    {
    }

    /// <summary>
    /// With no members, VideoDisplayControl gains no managed events from this interface.
    /// </summary>
    [ComVisible(false)]
    public interface _IVideoDisplayControlEvents_Event
    {
    }
}
