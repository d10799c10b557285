using UnityEngine;
namespace FavelaBombDefuse {
// The bomb-defuse round for the single local player, who attacks from the attack spawn: hold E
// ('use') inside a site to plant, the fuse runs, hold E at the bomb to defuse it. When the round
// ends the player is frozen for a moment, then the round resets. World and player are assigned by
// Main after Awake, so they are only read from Start on.
[DisallowMultipleComponent]
public class FavelaBombDefuseGame : MonoBehaviour {
  public enum Phase { Live, Planting, Planted, Defusing, Exploded, Defused, TimeUp }

  public FavelaBombDefuseWorld world;
  public FavelaBombDefusePlayerController player;
  public float roundTime=100;
  public float plantTime=3.2f;
  public float fuseTime=40;
  public float defuseTime=7;
  /// <summary>Seconds the player stays frozen on the result before the next round.</summary>
  public float resetDelay=5;
  /// <summary>How close (flat metres) the player must be to the bomb to defuse it.</summary>
  public float defuseRange=1.8f;
  /// <summary>Height band around a site's terrace that counts as inside it (site B sits under a deck).</summary>
  public float siteHeightBand=3;

  public Phase phase{get;private set;}
  public int round{get;private set;}
  /// <summary>Round clock before the plant, fuse clock after it.</summary>
  public float timeLeft{get;private set;}
  /// <summary>Plant or defuse progress, 0..1.</summary>
  public float progress{get;private set;}
  public FavelaSite currentSite{get;private set;}
  public FavelaSite plantedSite{get;private set;}
  public GameObject bomb{get;private set;}
  public string lastResult{get;private set;}
  public bool RoundOver{get{return phase==Phase.Exploded||phase==Phase.Defused||phase==Phase.TimeUp;}}
  /// <summary>True while the player stands close enough to the planted bomb to defuse it.</summary>
  public bool NearBomb{get{
    if(bomb==null||player==null)return false;
    Vector3 p=player.transform.position,b=bomb.transform.position;
    return FavelaBombDefuseConfig.FlatDistance(p,b)<=defuseRange&&Mathf.Abs(p.y-b.y)<=siteHeightBand;
  }}

  float endTimer;

  void Start(){ResetRound();}

  /// <summary>The site whose flat circle (and height band) holds the point, or null.</summary>
  public FavelaSite SiteAt(Vector3 p){
    if(world==null)return null;
    if(InSite(world.siteA,p))return world.siteA;
    if(InSite(world.siteB,p))return world.siteB;
    return null;
  }

  bool InSite(FavelaSite s,Vector3 p){
    return s!=null&&FavelaBombDefuseConfig.FlatDistance(p,s.center)<=s.radius&&Mathf.Abs(p.y-s.center.y)<=siteHeightBand;
  }

  void Update(){
    if(world==null||player==null)return;
    float dt=Time.deltaTime;
    currentSite=SiteAt(player.transform.position);
    switch(phase){
      case Phase.Live:
        timeLeft-=dt;
        if(timeLeft<=0){End(Phase.TimeUp,"Tempo esgotado — defensores vencem");break;}
        if(player.UseHeld&&currentSite!=null){phase=Phase.Planting;plantedSite=currentSite;progress=0;}
        break;
      case Phase.Planting:
        timeLeft-=dt;
        if(timeLeft<=0){End(Phase.TimeUp,"Tempo esgotado — defensores vencem");break;}
        // Letting go of E or leaving the site interrupts the plant and loses the progress.
        if(!player.UseHeld||currentSite!=plantedSite){phase=Phase.Live;plantedSite=null;progress=0;break;}
        progress+=dt/plantTime;
        if(progress>=1)Plant();
        break;
      case Phase.Planted:
      case Phase.Defusing:
        timeLeft-=dt;
        if(timeLeft<=0){Explode();break;}
        if(phase==Phase.Planted){
          if(player.UseHeld&&NearBomb){phase=Phase.Defusing;progress=0;}
          break;
        }
        if(!player.UseHeld||!NearBomb){phase=Phase.Planted;progress=0;break;}
        progress+=dt/defuseTime;
        if(progress>=1)End(Phase.Defused,"Bomba desarmada — defensores vencem");
        break;
      default:
        endTimer-=dt;
        if(endTimer<=0)ResetRound();
        break;
    }
  }

  void Plant(){
    phase=Phase.Planted;
    progress=0;
    timeLeft=fuseTime;
    Vector3 p=player.transform.position;
    bomb=GameObject.CreatePrimitive(PrimitiveType.Cube);
    bomb.name="Bomb";
    // The collider is removed so the bomb does not block the player standing on it.
    var col=bomb.GetComponent<Collider>();
    if(col!=null)Destroy(col);
    bomb.transform.SetParent(world.builtRoot,false);
    bomb.transform.position=new Vector3(p.x,p.y+0.12f,p.z);
    bomb.transform.localScale=new Vector3(0.42f,0.24f,0.3f);
    var mr=bomb.GetComponent<MeshRenderer>();
    var shader=Shader.Find("Standard")??Shader.Find("Legacy Shaders/Diffuse");
    if(mr!=null&&shader!=null)mr.sharedMaterial=new Material(shader){name="FavelaBombDefuse_bomb",color=FavelaBombDefuseConfig.SiteAColor};
    Debug.Log("[FavelaBombDefuse] bomba plantada no site "+plantedSite.id+" ("+plantedSite.name+")");
  }

  void Explode(){
    End(Phase.Exploded,"A bomba explodiu no site "+plantedSite.id+" — atacantes vencem");
  }

  void End(Phase result,string text){
    phase=result;
    progress=0;
    lastResult=text;
    endTimer=resetDelay;
    player.SetControlEnabled(false);
    Debug.Log("[FavelaBombDefuse] fim da rodada "+round+": "+text);
  }

  /// <summary>Removes the bomb, puts the player back on the attack spawn and starts a new round.</summary>
  public void ResetRound(){
    if(bomb!=null)Destroy(bomb);
    bomb=null;
    plantedSite=null;
    progress=0;
    round++;
    phase=Phase.Live;
    timeLeft=roundTime;
    if(player==null||world==null)return;
    if(world.attackSpawn!=null)player.Teleport(world.attackSpawn.pos,world.attackSpawn.yaw);
    player.SetControlEnabled(true);
  }
}
}
