/*
 * Builds a head-up display once, in Start, from world-space TextMesh lines parented under a
 * camera, then rewrites their text every LateUpdate from the game's phase, clock, progress and
 * current site. Build needs the views or player reference to find the camera. Refresh reads only
 * game and does nothing until the HUD exists and game is set. If both are set after Start, the HUD
 * stays unbuilt.
 */
using UnityEngine;
namespace FavelaBombDefuse {
// Round HUD built in code: a few TextMesh lines held in front of the eye camera, showing the round
// state, the clock, plant/defuse progress, the site the player is in and the key help. References
// are assigned by Main after Awake, so the HUD is built in Start.
[DisallowMultipleComponent]
public class FavelaBombDefuseHUD : MonoBehaviour {
  public FavelaBombDefuseGame game;
  public FavelaBombDefusePlayerController player;
  public FavelaBombDefuseWorld world;
  public FavelaBombDefuseViews views;

  public const string KeyHelp="WASD/setas: mover  Mouse: olhar  Shift: correr  Ctrl: agachar  Espaço: pular  E: plantar/desarmar  M: vista aérea  F: wireframe";

  Transform root;
  TextMesh stateText,timeText,progressText,siteText,helpText;

  void Start(){Build();Refresh();}
  void LateUpdate(){Refresh();}

  void Build(){
    // Guards against building a second set of lines.
    if(root!=null)return;
    // Camera choice, in order: views.cam, then player.eye. With neither, the lines hang under this
    // object's own transform.
    Camera cam=views!=null&&views.cam!=null?views.cam:(player!=null?player.eye:null);
    var go=new GameObject("HUD");
    root=go.transform;
    root.SetParent(cam!=null?cam.transform:transform,false);
    // Half a metre in front of the eye, inside the near plane's comfortable range.
    root.localPosition=new Vector3(0,0,0.5f);
    // Each line sits at a local height under the root, from 0.16 at the top down to -0.17 for the
    // key help.
    stateText=Line("Estado",0.16f,0.0042f,Color.white);
    timeText=Line("Tempo",0.13f,0.0036f,Color.white);
    progressText=Line("Progresso",-0.04f,0.0036f,FavelaBombDefuseConfig.RouteAColor);
    siteText=Line("Site",-0.12f,0.0032f,Color.white);
    helpText=Line("Ajuda",-0.17f,0.0022f,new Color(1,1,1,0.8f));
    helpText.text=KeyHelp;
  }

  TextMesh Line(string name,float y,float size,Color color){
    var go=new GameObject(name);
    go.transform.SetParent(root,false);
    go.transform.localPosition=new Vector3(0,y,0);
    var tm=go.AddComponent<TextMesh>();
    tm.anchor=TextAnchor.MiddleCenter;
    tm.alignment=TextAlignment.Center;
    tm.characterSize=size;
    tm.fontSize=64;
    tm.color=color;
    var font=Resources.GetBuiltinResource<Font>("Arial.ttf");
    // When the built-in Arial is found, the renderer also gets that font's material so the glyphs
    // draw with it. Otherwise the TextMesh keeps its defaults.
    if(font!=null){
      tm.font=font;
      var mr=go.GetComponent<MeshRenderer>();
      if(mr!=null)mr.sharedMaterial=font.material;
    }
    return tm;
  }

  void Refresh(){
    if(root==null||game==null)return;
    stateText.text=StateLine();
    // While the bomb is planted or being defused, the clock is labelled as the bomb's; in other
    // phases it is the round time.
    timeText.text=(game.phase==FavelaBombDefuseGame.Phase.Planted||game.phase==FavelaBombDefuseGame.Phase.Defusing?"Bomba ":"Tempo ")+Clock(game.timeLeft);
    // The bar shows only while planting or defusing and is empty in every other phase.
    progressText.text=game.phase==FavelaBombDefuseGame.Phase.Planting||game.phase==FavelaBombDefuseGame.Phase.Defusing?Bar(game.progress):"";
    siteText.text=SiteLine();
  }

  string StateLine(){
    switch(game.phase){
      case FavelaBombDefuseGame.Phase.Live:return "Rodada "+game.round+" — plante a bomba";
      case FavelaBombDefuseGame.Phase.Planting:return "Plantando a bomba…";
      case FavelaBombDefuseGame.Phase.Planted:return "Bomba plantada no site "+game.plantedSite.id+" — "+game.plantedSite.name;
      case FavelaBombDefuseGame.Phase.Defusing:return "Desarmando a bomba…";
      // Phases not listed show the game's lastResult text.
      default:return game.lastResult;
    }
  }

  string SiteLine(){
    FavelaSite s=game.currentSite;
    string where=s!=null?"Site "+s.id+" — "+s.name:"Fora dos sites";
    if(game.phase==FavelaBombDefuseGame.Phase.Live&&s!=null)return where+"  (segure E para plantar)";
    // The defuse hint appears only while planted and only when NearBomb is true, even inside a
    // site.
    if(game.phase==FavelaBombDefuseGame.Phase.Planted&&game.NearBomb)return where+"  (segure E para desarmar)";
    return where;
  }

  static string Clock(float seconds){
    // Rounds up and never goes below 0: 61.2 s gives 62, shown as "1:02"; -3 s shows "0:00".
    int s=Mathf.Max(0,Mathf.CeilToInt(seconds));
    return (s/60)+":"+(s%60).ToString("00");
  }

  static string Bar(float t){
    // 0.37 gives 3 filled cells, "[###-------] 37%". Values above 1 clamp to ten cells and 100%,
    // and values below 0 to none and 0%.
    int filled=Mathf.Clamp(Mathf.FloorToInt(t*10),0,10);
    return "["+new string('#',filled)+new string('-',10-filled)+"] "+Mathf.FloorToInt(Mathf.Clamp01(t)*100)+"%";
  }
}
}
