using UnityEngine;
namespace FavelaBombDefuse {
// Thin CharacterController movement/look controller that drives the player's own
// camera. WASD + mouse look + gravity. It never touches HUD/game code.
// Camera rig contract:
//   eye local position = (0, controller height - 0.16, 0)  (+ small bob while sprinting)
//   looking = transform.rotation (yaw) * rotation(pitch around X), camera local at eye origin.
[RequireComponent(typeof(CharacterController))]
[DisallowMultipleComponent]
public class FavelaBombDefusePlayerController : MonoBehaviour {
  /// <summary>The camera this controller drives.</summary>
  public Camera eye;
  /// <summary>World position the player (re)spawns at / falls back to. Set before enabling if needed.</summary>
  public Vector3 spawnPos=new Vector3(0,0.06f,-48);
  /// <summary>Spawn yaw in degrees (0 = facing +Z) applied on Start / Teleport fallback.</summary>
  public float spawnYaw=0;
  // ----------------------------------------------------------------- internals
  CharacterController cc;
  Vector3 velocity;
  float yaw,pitch,height=1.78f;
  bool controlEnabled=true;
  bool cursorLocked;
  float bob,bobPhase;

  /// <summary>Whether WASD/jump/look input is currently processed this frame.</summary>
  public bool ControlEnabled{get{return controlEnabled;}}
  /// <summary>True while crouching (controller height lowered).</summary>
  public bool Crouching{get;private set;}
  /// <summary>True while sprinting (shift held with movement, not crouching).</summary>
  public bool Sprinting{get;private set;}
  /// <summary>True when the CharacterController reports ground contact. Read-only.</summary>
  public bool Grounded{get{return cc!=null&&cc.isGrounded;}}
  /// <summary>True while control is enabled and the 'use' key ('E') is held.</summary>
  public bool UseHeld{get{return controlEnabled&&Input.GetKey(KeyCode.E);}}

  void Awake(){
    cc=GetComponent<CharacterController>();
    cc.radius=0.34f;
    cc.height=1.78f;
    cc.center=new Vector3(0,0.89f,0);
    cc.stepOffset=0.45f;
    cc.slopeLimit=52.0f;
    cc.skinWidth=0.04f;
    cc.minMoveDistance=0;
    yaw=spawnYaw;
  }

  void Start(){
    Teleport(spawnPos,spawnYaw);
    LockCursor(true);
  }

  void OnDestroy(){LockCursor(false);}

  void OnApplicationFocus(bool focused){
    if(focused&&controlEnabled&&gameObject.activeInHierarchy)LockCursor(true);
  }

  void Update(){
    // Clamp to 0.05 s so a hitch moves the player at most one 20 fps step; e.g. a 0.3 s frame with
    // velocity.y of -45 falls 2.25 m instead of 13.5 m.
    float dt=Mathf.Min(Time.deltaTime,0.05f);
    if(Input.GetMouseButtonDown(0)&&controlEnabled)LockCursor(true);
    if(Input.GetKeyDown(KeyCode.Escape))LockCursor(false);
    // Read back from Cursor rather than tracked, since Escape or focus loss can unlock it outside
    // this class.
    cursorLocked=Cursor.lockState==CursorLockMode.Locked;

    // No control → the player is frozen in place.
    if(!controlEnabled)return;

    // ---------- look
    if(dt>0&&cursorLocked){
      float mx=Input.GetAxisRaw("Mouse X");
      float my=Input.GetAxisRaw("Mouse Y");
      yaw+=mx*0.126f;
      // Clamped short of ±90 so the view never flips over the top.
      pitch=Mathf.Clamp(pitch-my*0.126f,-83,83);
    }

    // ---------- crouch (lower the controller height, hold ctrl)
    bool crouch=Input.GetKey(KeyCode.LeftControl)||Input.GetKey(KeyCode.RightControl);
    float targetH=crouch?1.15f:1.78f;
    if(!Mathf.Approximately(height,targetH)){
      // Standing up (6/s) is slower than crouching down (8/s); full 1.78 to 1.15 takes about 0.08
      // s down and 0.1 s up.
      height=Mathf.MoveTowards(height,targetH,(targetH>height?6.0f:8.0f)*dt);
      cc.height=height;
      // Center stays at half height so the capsule's bottom remains at the feet while it shrinks.
      cc.center=new Vector3(0,height*0.5f,0);
    }
    // 1.465 is the midpoint of 1.15 and 1.78, so Crouching flips halfway through the transition.
    Crouching=height<1.465f;

    // ---------- horizontal movement (wish dir on the player's own axes)
    float f=0,s=0;
    if(Input.GetKey(KeyCode.W)||Input.GetKey(KeyCode.UpArrow))f+=1;
    if(Input.GetKey(KeyCode.S)||Input.GetKey(KeyCode.DownArrow))f-=1;
    if(Input.GetKey(KeyCode.D)||Input.GetKey(KeyCode.RightArrow))s+=1;
    if(Input.GetKey(KeyCode.A)||Input.GetKey(KeyCode.LeftArrow))s-=1;
    Vector3 wish=transform.right*s+transform.forward*f;
    // Only normalized when longer than 1, so diagonals are not faster (W+D gives about 0.707 on
    // each axis).
    if(wish.sqrMagnitude>1)wish.Normalize();

    bool sprint=Input.GetKey(KeyCode.LeftShift)||Input.GetKey(KeyCode.RightShift);
    float speed=4.4f;
    if(crouch)speed*=0.5f;
    else if(sprint)speed*=1.7f;
    Sprinting=sprint&&!crouch&&wish.sqrMagnitude>0.01f;
    Vector3 wishVel=wish*speed;

    // ---------- horizontal accel/decel
    bool grounded=cc.isGrounded;
    float rate;
    // Faster acceleration with input than braking without it, and weak air control.
    if(grounded)rate=wish.sqrMagnitude>0.001f?60.0f:28.0f;
    else rate=14.0f;
    Vector3 hor=new Vector3(velocity.x,0,velocity.z);
    hor=Vector3.MoveTowards(hor,wishVel,rate*dt);
    velocity.x=hor.x;velocity.z=hor.z;

    // ---------- jump
    if(grounded&&velocity.y<=0.1f&&Input.GetKeyDown(KeyCode.Space))velocity.y=5.1f;

    // ---------- gravity
    velocity.y-=18.0f*dt;
    if(velocity.y<-45)velocity.y=-45;

    // ---------- integrate, resolve against map collider
    cc.Move(velocity*dt);
    // Zeroed after landing so gravity does not build up a large downward speed while standing.
    if(cc.isGrounded&&velocity.y<0)velocity.y=0;

    // ---------- safety
    if(transform.position.y<-25){
      Debug.LogWarning("[FavelaBombDefuse] player fell out of the map — respawning at the attack spawn");
      Teleport(spawnPos,spawnYaw);
      // Returns so look and bob are not applied over the fresh teleport state.
      return;
    }

    // ---------- head bob (tiny, only while sprinting on the ground)
    float horSpeed=new Vector2(velocity.x,velocity.z).magnitude;
    if(Sprinting&&grounded&&!Crouching&&horSpeed>1.4f){
      // Phase speed scales with speed relative to walk speed; sprinting at 7.48 advances about
      // 15.3 rad/s.
      bobPhase+=dt*9.0f*(horSpeed/4.4f);
      bob=Mathf.Sin(bobPhase)*0.03f;
    }else if(!Mathf.Approximately(bob,0)){
      bob=Mathf.Lerp(bob,0,Mathf.Min(1,dt*10.0f));
      if(Mathf.Abs(bob)<0.0001f)bob=0;
    }

    ApplyLook();
  }

  /// <summary>
  /// Runs after Update so the eye height reflects this frame's crouch and bob.
  /// </summary>
  void LateUpdate(){
    // Keep the eye glued to the rig every rendered frame while in control: local height follows
    // the controller height plus the current bob. Without control (aerial view) the camera is left
    // where its owner put it.
    if(controlEnabled&&eye!=null&&eye.transform.parent==transform){
      Vector3 le=eye.transform.localPosition;
      le.y=height-0.16f+bob;
      eye.transform.localPosition=le;
    }
  }

  // ----------------------------------------------------------------- internals
  void ApplyLook(){
    transform.rotation=Quaternion.Euler(0,yaw,0);
    if(eye!=null)eye.transform.localRotation=Quaternion.Euler(pitch,0,0);
  }

  /// <summary>Snap the player (and camera) to a new world position/yaw.</summary>
  public void Teleport(Vector3 pos,float newYaw){
    // The CharacterController overrides direct position writes while enabled, so it is turned off
    // around the move.
    if(cc!=null)cc.enabled=false;
    transform.position=pos;
    yaw=newYaw;pitch=0;
    velocity=Vector3.zero;
    height=1.78f;
    // This uses cc without the null check above, so Teleport requires Awake to have run.
    cc.height=height;
    cc.center=new Vector3(0,height*0.5f,0);
    bob=0;bobPhase=0;Crouching=false;Sprinting=false;
    if(cc!=null)cc.enabled=true;
    ApplyLook();
    if(eye!=null)eye.transform.localPosition=new Vector3(0,height-0.16f,0);
  }

  /// <summary>Teleport keeping the current yaw.</summary>
  public void Teleport(Vector3 pos){Teleport(pos,yaw);}

  /// <summary>
  /// Enable/disable control. When disabled the player cannot be moved by input,
  /// its velocity is cleared and yaw/pitch stay frozen.
  /// </summary>
  public void SetControlEnabled(bool enabled){
    controlEnabled=enabled;
    if(!enabled){
      velocity=Vector3.zero;
      bob=0;Sprinting=false;
      LockCursor(false);
      return;
    }
    LockCursor(true);
  }

  /// <summary>Snapshot of position, yaw/pitch and movement flags for scripted scenarios/UI.</summary>
  public FavelaPlayerState GetState(){
    FavelaPlayerState st=new FavelaPlayerState();
    st.pos=transform.position;
    st.yaw=yaw;
    st.pitch=pitch;
    st.onGround=cc!=null&&cc.isGrounded;
    st.crouching=Crouching;
    st.sprinting=Sprinting;
    st.enabled=controlEnabled;
    return st;
  }

  /// <summary>Grab/release the mouse (first person). Also callable from scenario scripts.</summary>
  public static void LockCursor(bool locked){
    Cursor.lockState=locked?CursorLockMode.Locked:CursorLockMode.None;
    Cursor.visible=!locked;
  }
}
}
