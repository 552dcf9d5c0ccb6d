/*
 * Describes a video format as a frame rate, a frame size and an interlace flag, tagged with an
 * EStandard value. A static table built once at type load holds one prototype per enum member,
 * filled in by the private constructor's switch. GetFromEnum and GetFromParam hand out clones of
 * those prototypes, so callers can change them without touching the table. Changing any property
 * to a different value relabels the instance as Custom, so Standard names a preset only while its
 * values are untouched.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PritaRo
{
  /// <summary>
  /// Every member except Custom gets fixed values in the private constructor; the interlaced 1080
  /// members store 25, 29.97 and 30 as their rates, not the numbers in their names.
  /// </summary>
  public enum EStandard
  {
    PAL720x576,
    NTSC720x480,
    PALHALF352x576,
    NTSCHALF352x480,
    HDTV720p24,
    HDTV720p25,
    HDTV720p29,
    HDTV720p30,
    HDTV720p50,
    HDTV720p59,
    HDTV720p60,
    HDTV1080i50,
    HDTV1080i59,
    HDTV1080i60,
    HDTV1080p24,
    HDTV1080p25,
    HDTV1080p29,
    HDTV1080p30,
    VGA640x480p30,
    VGA800x600p30,
    XGA1024x768p20,
    XGA1024x768p30,
    SXGA1280x768p15,
    SXGA1280x768p20,
    SXGA1280x768p30,
    SXGA1280x1024p10,
    SXGA1280x1024p15,
    SXGA1280x1024p20,
    SXGA1280x1024p30,
    /// <summary>
    /// Label for instances built or changed by hand; the private constructor maps it, and any
    /// undefined value, to 25 fps, 720x576, interlaced.
    /// </summary>
    Custom
  }
  public class TVStandardHelper
  {
    #region STATIC STUFF

    /// <summary>
    /// Built during type initialization with one entry per member, Custom included; entries are
    /// only ever cloned and never handed out directly.
    /// </summary>
    private static Dictionary<EStandard, TVStandardHelper> sTVStandarts = CreateStandards();

    /// <summary>
    /// Static initializers run in textual order, so this is still 0x0 while CreateStandards runs
    /// above; the private constructor never reads it, but anything called from CreateStandards that
    /// used defScreenSize would see the empty size.
    /// </summary>
    private static Size _defScreenSize = new Size(720, 576);
    public static Size defScreenSize { get { return _defScreenSize; } }

    public static TVStandardHelper Default
    {
      get
      {
        return new TVStandardHelper(EStandard.PAL720x576);
      }
    }
    #endregion

    #region PROPERTIES

    /// <summary>
    /// Fallbacks for the public constructor's out-of-range arguments; several presets also take
    /// their 25 fps from defFrameRate.
    /// </summary>
    public const double defFrameRate = 25;
    public const bool defInterleced = true;

    private EStandard _standard;

    public EStandard Standard
    {
      get { return _standard; }
      // Only relabels the instance: it does not load the named standard's rate, size or interlace.
      set { _standard = value; }
    }

    private double _frameRate;

    public double FrameRate
    {
      get { return _frameRate; }
      set
      {
        // Only a real change relabels as Custom, and the comparison is exact, so assigning 29.97
        // to an NTSC instance keeps the tag while 29.970001 does not.
        if (value != _frameRate)
        {
          _standard = EStandard.Custom;
        }

        _frameRate = value;
      }
    }

    private Size _screenSize;

    public Size ScreenSize 
    { 
      get 
      { 
        return _screenSize; 
      } 
      set 
      {
        if (value != _screenSize)
        {
          _standard = EStandard.Custom;
        }

        _screenSize = value; 
      } 
    }

    private bool _interlaced;

    public bool Interlaced 
    {
      get { return _interlaced; }
      set
      {
        if (value != _interlaced)
        {
          _standard = EStandard.Custom;
        }
        _interlaced = value;
      }
    }

    #endregion

    #region PUBLIC FUNCTIONS

    /// <summary>
    /// Always tagged Custom, even when the values match a preset. interleced works as a three-way
    /// switch: negative takes defInterleced, 0 means progressive, and any positive value means
    /// interlaced.
    /// </summary>
    public TVStandardHelper(double frameRate, Size screenSize, int interleced)
    {
      _standard = EStandard.Custom;

      // Rates below 1, including 0, become 25, and a zero width or height replaces the whole size;
      // for example (0, 1280x0, -1) gives 25 fps, 720x576, interlaced.
      _frameRate = frameRate >= 1 ? frameRate : defFrameRate;
      _screenSize = (screenSize.Height != 0 && screenSize.Width != 0) ? screenSize : defScreenSize;
      _interlaced = interleced >= 0 ? (interleced == 0 ? false : true) : defInterleced;
    }

    /// <summary>
    /// Only CreateStandards and Default call this, so every preset instance gets its values here.
    /// </summary>
    private TVStandardHelper(EStandard standard)
    {
        _standard = standard;

        switch (standard)
        {
            case EStandard.PAL720x576: 
            {
                _frameRate = TVStandardHelper.defFrameRate;
                _screenSize = new Size(720, 576);
                _interlaced = true;
                break;
            }
            case EStandard.NTSC720x480: 
            {
                _frameRate = 29.97;
                _screenSize = new Size(720, 480);
                _interlaced = true;
                break;
            }
            case EStandard.PALHALF352x576: 
            {
                _frameRate = TVStandardHelper.defFrameRate;
                _screenSize = new Size(352, 576);
                _interlaced = true;
                break;
            }
            case EStandard.NTSCHALF352x480: 
            {
                _frameRate = 29.97;
                _screenSize = new Size(352, 480);
                _interlaced = true;
                break;
            }
            case EStandard.HDTV720p24: 
            {
                _frameRate = 24;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV720p25: 
            {
                _frameRate = TVStandardHelper.defFrameRate;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV720p29: 
            {
                _frameRate = 29.97;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV720p30: 
            {
                _frameRate = 30;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV720p50: 
            {
                _frameRate = 50;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV720p59: 
            {
                // Matched by exact equality in GetFromParam.
                _frameRate = 59.94;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV720p60: 
            {
                _frameRate = 60;
                _screenSize = new Size(1280, 720);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV1080i50: 
            {
                _frameRate = TVStandardHelper.defFrameRate;
                _screenSize = new Size(1920, 1080);
                _interlaced = true;
                break;
            }
            case EStandard.HDTV1080i59: 
            {
                _frameRate = 29.97;
                _screenSize = new Size(1920, 1080);
                _interlaced = true;
                break;
            }
            case EStandard.HDTV1080i60: 
            {
                _frameRate = 30;
                _screenSize = new Size(1920, 1080);
                _interlaced = true;
                break;
            }
            case EStandard.HDTV1080p24: 
            {
                _frameRate = 24;
                _screenSize = new Size(1920, 1080);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV1080p25: 
            {
                _frameRate = TVStandardHelper.defFrameRate;
                _screenSize = new Size(1920, 1080);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV1080p29: 
            {
                _frameRate = 29.97;
                _screenSize = new Size(1920, 1080);
                _interlaced = false;
                break;
            }
            case EStandard.HDTV1080p30: 
            {
                _frameRate = 30;
                _screenSize = new Size(1920, 1080);
                _interlaced = false;
                break;
            }
            case EStandard.VGA640x480p30: 
            {
                _frameRate = 30;
                _screenSize = new Size(640, 480);
                _interlaced = false;
                break;
            }
            case EStandard.VGA800x600p30: 
            {
                _frameRate = 30;
                _screenSize = new Size(800, 600);
                _interlaced = false;
                break;
            }
            case EStandard.XGA1024x768p20: 
            {
                _frameRate = 20; 
                _screenSize = new Size(1024, 768);
                _interlaced = false;
                break;
            }
            case EStandard.XGA1024x768p30: 
            {
                _frameRate = 30; 
                _screenSize = new Size(1024, 768);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x768p15: 
            {
                _frameRate = 15;
                _screenSize = new Size(1280, 768);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x768p20: 
            {   
                _frameRate = 20;
                _screenSize = new Size(1280, 768);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x768p30: 
            {
                _frameRate = 30;
                _screenSize = new Size(1280, 768);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x1024p10: 
            {
                _frameRate = 10;
                _screenSize = new Size(1280, 1024);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x1024p15: 
            {
                _frameRate = 15;
                _screenSize = new Size(1280, 1024);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x1024p20: 
            {
                _frameRate = 20;
                _screenSize = new Size(1280, 1024);
                _interlaced = false;
                break;
            }
            case EStandard.SXGA1280x1024p30: 
            {
                _frameRate = 30;
                _screenSize = new Size(1280, 1024);
                _interlaced = false;
                break;
            }
            // Grouped with Custom so that an integer cast to EStandard outside the defined members
            // still produces a complete instance, labelled Custom.
            default:
            case EStandard.Custom:
            {
                _frameRate = TVStandardHelper.defFrameRate;
                _screenSize = new Size(720, 576);
                _interlaced = true;
                _standard = EStandard.Custom;
                break;
            }
        }
    }

    /// <summary>
    /// Reads through the getters, so no setter runs and the copy keeps the source's Standard.
    /// </summary>
    private TVStandardHelper(TVStandardHelper from)
    {
      _frameRate = from.FrameRate; 
      _screenSize = from.ScreenSize;
      _interlaced = from.Interlaced;
      _standard = from.Standard;
    }

    internal TVStandardHelper Clone()
    {
      return new TVStandardHelper(this); 
    }
    #endregion

    #region PRIVATE AND STATIC FUNCTIONS

    /// <summary>
    /// Enum.GetValues lists each member once, so Add never meets a duplicate key.
    /// </summary>
    private static Dictionary<EStandard, TVStandardHelper> CreateStandards()
    {
      Dictionary<EStandard, TVStandardHelper> standards = new Dictionary<EStandard, TVStandardHelper>();

      foreach (EStandard st in Enum.GetValues(typeof(EStandard)))
      {
        standards.Add(st, new TVStandardHelper(st));
      }

      return standards;
    }

    public static TVStandardHelper GetFromEnum(EStandard standard)
    {
      TVStandardHelper value;

      // Every defined member is in the table, so this miss happens only for integers cast outside
      // the enum; they get a new PAL720x576 instance, not the Custom prototype.
      if (!sTVStandarts.TryGetValue(standard, out value))
      {
        value = TVStandardHelper.Default;
      }
      else
      {
        value = value.Clone();
      }

      return value;
    }

    /// <summary>
    /// Makes up to three passes of growing looseness over the table, and each pass returns a clone
    /// of the first matching entry the dictionary enumerates; the rate and both size dimensions
    /// must match exactly.
    /// </summary>
    public static TVStandardHelper GetFromParam(double frameRate, Size screenSize, int interleced)
    {
      TVStandardHelper value = null;

      // The first pass runs only when interlacing is given: with (25, 1920x1080, 1) it returns
      // HDTV1080i50, and with (25, 1920x1080, 0) it returns HDTV1080p25.
      if (interleced >= 0)
      {
        foreach (KeyValuePair<EStandard, TVStandardHelper> kvp in sTVStandarts)
        {
          if (kvp.Value.FrameRate == frameRate && kvp.Value.ScreenSize == screenSize && kvp.Value.Interlaced == (interleced == 0 ? false : true))
          {
            value = kvp.Value.Clone();
            break;
          }
        }

        if (value != null)
        {
          return value;
        }
      }

      // This pass ignores interlacing, so (29.97, 352x480, 0) finds no progressive preset and
      // returns NTSCHALF352x480, which is interlaced.
      foreach (KeyValuePair<EStandard, TVStandardHelper> kvp in sTVStandarts)
      {
        if (kvp.Value.FrameRate == frameRate && kvp.Value.ScreenSize == screenSize)
        {
          value = kvp.Value.Clone();
          break;
        }
      }

      if (value != null)
      {
        return value;
      }

      // A rate of 0 counts as unknown here and matches on size alone, so (0, 720x480, -1) returns
      // NTSC720x480 at 29.97.
      if (frameRate == 0)
      {
        foreach (KeyValuePair<EStandard, TVStandardHelper> kvp in sTVStandarts)
        {
          if (kvp.Value.ScreenSize == screenSize)
          {
            value = kvp.Value.Clone();
            break;
          }
        }
      }

      // When nothing matches, the public constructor builds a Custom instance with its fallbacks;
      // (12, 640x480, 0) gives 12 fps, 640x480, progressive.
      if (value == null)
      {
        value = new TVStandardHelper(frameRate, screenSize, interleced);
      }

      return value;
    }
    #endregion
  }
}
