/*
 * Mutable INotifiable data; NotificationPanel reads its Title, AtlasName and Index to choose text
 * and icon.
 */
namespace TelraTia.BBDrift {
  public class Notification : INotifiable {
    public string Title {
      get;
      set;
    }

    public string[] IconLayers {
      get;
      set;
    }
    
    public string AtlasName {
      get;
      set;
    }

    public int Index {
      get;
      set;
    }
  }
}
