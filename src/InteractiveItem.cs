/*
 * Base for a level object that sits under a Bone's transform and turns a 0..1 move progress into
 * item events passed to OnChangeState, each carrying the item under "item" and some also
 * "progress". OnActionStart resets the stored progress, after which subclasses feed samples to
 * GeneratePositionEvent. That method keeps start, end and heading flags between calls, so edge
 * events fire once and a direction change fires only on a real reversal. The bone, parent bone,
 * bone object and parent item are found from the transform hierarchy on first use and cached. Hit
 * tests use the item's MeshColliders, and height is read and set as the parent object's world y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Level;
using Assets.Scripts.Level.Objects;
using UnityEngine;
using Object = UnityEngine.Object;

public class InteractiveItem : LevelObject
{
  protected ControlState State;
  protected int            _currentState;
  protected int            _previousState;
  protected Vector2        _previousTouch;
  public    int            StartLevel;
  protected InputListener  SubPart;
  private   Bone           _bone;
  private   GameObject     _parentGameObject;
  private   Bone           _parentBone;
  private   InteractiveItem _parentItem;

  /// <summary>
  /// True while progress is taken to be rising; set true at the start position and false at the
  /// end, so a reversal is judged against the last known heading.
  /// </summary>
  private bool  _inFront           = true;
  private bool  _showStartPosition;
  private bool  _showEndPosition;
  /// <summary>
  /// Last progress seen by GeneratePositionEvent; zero also marks a move that has just begun.
  /// </summary>
  private float _oldProgress;

  protected void OnActionStart(InteractiveItem item){
    // With this at zero, the next GeneratePositionEvent treats the item as at its start and raises
    // ItemMovedToStart, unless that event is already flagged as shown.
    _oldProgress = 0;
    OnChangeState(Event.ItemStartMove, new Dictionary<string, object> { { "item", item } });
  }

  protected void OnActionEnd(InteractiveItem item){
    OnChangeState(Event.ItemEndMove, new Dictionary<string, object> { { "item", item } });
  }

  protected void OnActionTap(InteractiveItem item){
    OnChangeState(Event.ItemTap, new Dictionary<string, object> { { "item", item } });
  }

  private void OnActionInStartPosition(InteractiveItem item){
    OnChangeState(Event.ItemMovedToStart, new Dictionary<string, object> {{"item", item}});
  }

  private void OnActionChangeDirectionMove(InteractiveItem item, float progress){
    OnChangeState(Event.ItemChangeDir, new Dictionary<string, object> {{"item", item}, {"progress", progress}});
  }

  private void OnActionInEndPosition(InteractiveItem item){
    OnChangeState(Event.ItemMovedToEnd, new Dictionary<string, object> {{"item", item}});
  }

  private void OnActionInPosition(InteractiveItem item, float progress){
    OnChangeState(Event.ItemMoved, new Dictionary<string, object> { { "item", item }, { "progress", progress } });
  }

  public Bone Bone{
    // Cached after the first non-null lookup; needs a parent transform that carries a Bone
    // component.
    get { return _bone ?? (_bone = transform.parent.GetComponent<Bone>()); }
  }

  private Bone ParentBone{
    get { return _parentBone ?? (_parentBone = Bone.Parent); }
  }

  public GameObject BoneObject{
    get { return _parentGameObject ?? (_parentGameObject = transform.parent.gameObject); }
  }

  public InteractiveItem ParentItem{
    get{
      if(ParentBone == null){return null;}
      // Takes the parent bone's first item; when that list is empty, null is returned and not
      // cached, so the lookup repeats on later calls.
      return _parentItem ?? (_parentItem = ParentBone.InteractiveItems.Count > 0 ? ParentBone.InteractiveItems[0] : null);
    }
  }

  public int CurrentState{
    get { return _currentState; }
  }

  public virtual void StartMove(iPhoneTouch t, RaycastHit hit){
  }

  public virtual void Tap(iPhoneTouch t, RaycastHit hit){
  }

  public bool IsFront(){
    // True when the item's forward axis has a positive world y component.
    return transform.forward.y > 0;
  }

  public IEnumerable<Mesh> GetMeshes(){
    Func<Transform, Mesh> getSharedMesh = trans => {
                                            var meshCollider = trans.gameObject.GetComponent<MeshCollider>();
                                            return meshCollider == null ? null : meshCollider.sharedMesh;
                                          };
    // Only direct children plus the item itself are searched, not deeper descendants.
    var transforms = transform.Cast<Transform>().Concat(new[] { transform });
    // Transforms without a MeshCollider are dropped, and the list is built fresh on each call.
    return transforms.Select(trans => new{ trans, mesh = getSharedMesh(trans) }).Where(a => a.mesh != null)
      .Select(a => a.mesh).ToList();
  }

  /// <summary>
  /// Progress is expected in 0..1. The 0.01 margins count values near either end as reached, e.g.
  /// 0.995 fires ItemMovedToEnd once until progress drops to 0.99 or below.
  /// </summary>
  protected void GeneratePositionEvent(float progress){
    // The start branch also fires right after OnActionStart because _oldProgress is then zero; the
    // flag holds it to one event until progress leaves the start margin.
    if(progress < 1e-2f || _oldProgress == 0f){
      if(!_showStartPosition){
        _showStartPosition = true;
        _inFront = true;
        OnActionInStartPosition(this);
      }
    }else{
      _showStartPosition = false;
    }

    if(progress > (1 - 1e-2f)){
      if(!_showEndPosition){
        _showEndPosition = true;
        _inFront = false;
        OnActionInEndPosition(this);
      }
    }else{
      _showEndPosition = false;
    }

    // Direction checks run only strictly inside the margins. For example, with _inFront true,
    // samples 0.5 then 0.4 raise ItemChangeDir with 0.4 and set _inFront to false; a later 0.45
    // sets it back to true.
    if(progress > 1e-2f && progress < (1 - 1e-2f)){
      if(_inFront && progress < _oldProgress){
        _inFront = false;
        OnActionChangeDirectionMove(this, progress);
      }else if(!_inFront && progress > _oldProgress){
        _inFront = true;
        OnActionChangeDirectionMove(this, progress);
      }
    }

    // Repeated identical samples raise no ItemMoved event.
    if(_oldProgress != progress){
      OnActionInPosition(this, progress);
    }

    _oldProgress = progress;
  }

  /// <summary>
  /// Determines whether [is point in item polygons] [the specified point].
  /// </summary>
  /// <param name="point">The point.</param>
  public bool PointInItemPolygons(Vector2 point){
    // Polygons are rebuilt from the collider meshes on every call, and a point inside any of them
    // counts as inside the item.
    var meshes = GetMeshes();
    var polygons = Geometry.CreatePolygon(transform, meshes);
    return polygons.Any(polygon => Geometry.IsPointInPolygon(polygon.ToArray(), point));
  }

  public void SetHeight(float height){
    // Keeps the parent's world x and z and replaces only y.
    var targetPositionOfPart = transform.parent.position;
    targetPositionOfPart.y = height;

    var objectRelatedToper = BoneObject.transform;

    // The world target is converted into the space of the bone object's own parent, so assigning
    // localPosition places the bone object at that world point.
    var relativePos = objectRelatedToper.parent.InverseTransformPoint(targetPositionOfPart);
    objectRelatedToper.localPosition = relativePos;
  }

  public float GetHeight(){
    // Reads the same world y on the parent object that SetHeight writes.
    return BoneObject.transform.position.y;
  }

  public enum FPState{
    Zero,
    First
  }

  protected enum ControlState{
    Inactive,
    ActiveManual,
    ActiveAuto
  }
}
