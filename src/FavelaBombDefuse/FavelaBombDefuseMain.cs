/*
 * Bootstraps the scene on one GameObject by finding or adding the world, props, game and HUD
 * components and wiring their cross references. If no player controller is found among the
 * children, a player rig with an eye camera is built. Awake only does this wiring, and Start then
 * builds the world and then the props if either is not built yet. Each frame, M and F toggle the
 * views, and the sun is kept at a fixed offset from the player, aimed at them.
 */
using UnityEngine;
namespace FavelaBombDefuse {
[DisallowMultipleComponent]
public class FavelaBombDefuseMain : MonoBehaviour {
  /// <summary>
  /// With the player at (0,0.06,-48), the sun goes to (48,62.06,-82) and looks back at the player.
  /// </summary>
  public readonly static Vector3 SunOffset=new Vector3(48,62,-34);
  public FavelaBombDefuseWorld world;
  public FavelaBombDefuseProps props;
  public FavelaBombDefusePlayerController player;
  public FavelaBombDefuseGame game;
  public FavelaBombDefuseViews views;
  public FavelaBombDefuseHUD hud;
  public Camera eye;
  void Awake(){EnsureReferences();}
  void Start(){EnsureBuilt();}
  void Update(){
    if(Input.GetKeyDown(KeyCode.M)&&views!=null)views.ToggleAerial();
    if(Input.GetKeyDown(KeyCode.F)&&views!=null)views.ToggleWireframe();
    FollowSun();
  }
  void EnsureReferences(){
    if(world==null)world=GetComponent<FavelaBombDefuseWorld>();
    if(world==null)world=gameObject.AddComponent<FavelaBombDefuseWorld>();
    if(props==null)props=GetComponent<FavelaBombDefuseProps>();
    if(props==null)props=gameObject.AddComponent<FavelaBombDefuseProps>();
    // Props get the world reference before their Build call in Start.
    props.world=world;
    if(player==null)player=GetComponentInChildren<FavelaBombDefusePlayerController>(true);
    if(player==null)player=CreatePlayerRig();
    // Skipped after CreatePlayerRig, which already assigns eye.
    if(eye==null)eye=player.GetComponentInChildren<Camera>(true);
    if(eye!=null){
      eye.fieldOfView=72.0f;eye.nearClipPlane=0.1f;eye.farClipPlane=900;
      eye.clearFlags=CameraClearFlags.Skybox;eye.allowHDR=true;
      if(player.eye==null)player.eye=eye;
      if(views==null)views=eye.GetComponent<FavelaBombDefuseViews>();
      if(views==null)views=eye.gameObject.AddComponent<FavelaBombDefuseViews>();
    }
    if(views!=null){views.cam=eye;views.world=world;views.player=player;}
    if(game==null)game=GetComponent<FavelaBombDefuseGame>();
    if(game==null)game=gameObject.AddComponent<FavelaBombDefuseGame>();
    game.world=world;game.player=player;
    if(hud==null)hud=GetComponent<FavelaBombDefuseHUD>();
    if(hud==null)hud=gameObject.AddComponent<FavelaBombDefuseHUD>();
    hud.game=game;hud.player=player;hud.world=world;hud.views=views;
  }
  FavelaBombDefusePlayerController CreatePlayerRig(){
    var pgo=new GameObject("Player");
    pgo.transform.SetParent(transform,false);
    // This is the same point as the controller's default spawnPos, which its Start teleports to.
    pgo.transform.position=new Vector3(0,0.06f,-48);
    pgo.AddComponent<CharacterController>();
    var pc=pgo.AddComponent<FavelaBombDefusePlayerController>();
    var eyeGo=new GameObject("EyeCamera");
    eyeGo.transform.SetParent(pgo.transform,false);
    // An eye height of 1.62 is the standing height 1.78 minus 0.16, the offset the controller's
    // LateUpdate keeps.
    eyeGo.transform.localPosition=new Vector3(0,1.62f,0);
    var cam=eyeGo.AddComponent<Camera>();
    cam.fieldOfView=72.0f;cam.nearClipPlane=0.1f;cam.farClipPlane=900;
    cam.clearFlags=CameraClearFlags.Skybox;
    if(eyeGo.GetComponent<AudioListener>()==null)eyeGo.AddComponent<AudioListener>();
    pc.eye=cam;eye=cam;
    Debug.Log("[FavelaBombDefuse] player rig created (CharacterController + EyeCamera)");
    return pc;
  }
  void EnsureBuilt(){
    // The world builds before the props, and each call is guarded by its built flag.
    if(world!=null&&!world.built)world.Build();
    if(props!=null&&!props.built)props.Build();
  }
  void FollowSun(){
    if(world==null||world.sun==null||player==null)return;
    Vector3 p=player.transform.position;
    world.sun.position=p+SunOffset;
    world.sun.LookAt(p);
  }
}
}
