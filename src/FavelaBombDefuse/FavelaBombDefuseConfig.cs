using UnityEngine;
namespace FavelaBombDefuse {
// Shared map constants: material keys, texture tiling, the terrace bands and the palette. Colours
// are parsed here from plain hex so the static tables of the other classes can use them.
public static class FavelaBombDefuseConfig {
  /// <summary>Material keys in the index order of the World's inspector array.</summary>
  public static readonly string[] MaterialKeys={
    "brick","brickDark","concrete","ground","asphalt","plasterPink","plasterBlue","plasterYellow",
    "plasterGreen","plasterTeal","metalSheet","wood"
  };
  /// <summary>Terraces from low to high; z is design z (the negated world z).</summary>
  public static readonly FavelaTerrace[] Terraces={
    new FavelaTerrace{y=0,zMin=20,zMax=56},
    new FavelaTerrace{y=2,zMin=4,zMax=20},
    new FavelaTerrace{y=4,zMin=-18,zMax=4},
    new FavelaTerrace{y=6,zMin=-36,zMax=-18},
    new FavelaTerrace{y=8,zMin=-56,zMax=-36}
  };
  public static readonly Color SiteAColor=Hex("e8483b");
  public static readonly Color SiteBColor=Hex("3b82e8");
  public static readonly Color RouteAColor=Hex("f2a33a");
  public static readonly Color RouteBColor=Hex("4fc3f7");
  public static readonly Color RouteMidColor=Hex("b388ff");
  public static readonly Color Fog=Hex("c9c3b5");
  public static readonly Color HemiSky=Hex("9ec3e6");
  public static readonly Color SkyHorizon=Hex("e9d6b8");
  public static readonly Color HemiGround=Hex("7a6a55");
  public static readonly Color SkyTop=Hex("4a7fc1");
  public static readonly Color Sun=Hex("fff1d6");

  /// <summary>Parses six hex digits without '#' ("e8e4dc") into an opaque colour.</summary>
  public static Color Hex(string hex){
    int v=System.Convert.ToInt32(hex,16);
    return new Color(((v>>16)&255)/255f,((v>>8)&255)/255f,(v&255)/255f,1f);
  }

  /// <summary>Metres covered by one repeat of the key's texture on a box face.</summary>
  public static float TileMetres(string key){
    switch(key){
      case "brick":case "brickDark":case "metalSheet":return 2f;
      case "wood":return 1.5f;
      case "ground":case "asphalt":return 4f;
      default:return 3f;
    }
  }

  /// <summary>Distance in the xz plane. Height is ignored.</summary>
  public static float FlatDistance(Vector3 a,Vector3 b){
    float dx=a.x-b.x,dz=a.z-b.z;
    return Mathf.Sqrt(dx*dx+dz*dz);
  }
}
}
