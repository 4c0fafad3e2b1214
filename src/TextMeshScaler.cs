using System;
using UnityEngine;

/// <summary>
/// Shrinks a TextMesh's characterSize in fixed steps until the rendered bounds fit the
/// RectTransform.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class TextMeshScaler : MonoBehaviour
{
	public Int32 SizeGroup;

	/// <summary>
	/// 700 tries of 0.015 give at most 10.5 in total, so larger starting sizes can still overflow;
	/// the size stops at its last step above zero.
	/// </summary>
	private Single ScaleDelta = 0.015f;
	private Int32 _tryCount = 700;

	private TextMesh _textMesh;
	private MeshRenderer _textMeshRenderer;
	private RectTransform _rectTrans;
	private Single _charSize, _nextCharSize, _originalSize;

	private Boolean tuningRequired;
	private Boolean _tuningComplete;

	void Awake()
	{
		_textMesh = GetComponent<TextMesh>();
		_textMeshRenderer = GetComponent<MeshRenderer>();
		_rectTrans = GetComponent<RectTransform>();

		if (_textMesh != null)
			_originalSize = _textMesh.characterSize;
	}

	void Init()
	{
		_tuningComplete = false;
		if (_textMesh == null || _textMeshRenderer == null)
		{
			Debug.LogError("TextMeshScaler: components not found to processing...");
			return;
		}
		// Each tuning pass starts again from the size read in Awake, so the result does not depend
		// on earlier calls.
		_textMesh.characterSize = _originalSize;

		Vector3 initSize = _textMeshRenderer.bounds.size;
		// The rect height is compared against world-space bounds z, so this assumes text lying in
		// the XZ plane with a parent scale of 1.
		Vector3 rectSize = new Vector3(_rectTrans.rect.width, 0, _rectTrans.rect.height);
		tuningRequired = !(InBound(rectSize, initSize));

		_charSize = _textMesh.characterSize;
		_nextCharSize = _charSize;
	}

	public Single CharSize
	{
		get { return _textMesh.characterSize; }
		set { _textMesh.characterSize = value; }
	}

	public Single OptimalCharSize
	{
		get { return CharSizeTuning(); }
	}

	private Single CharSizeTuning()
	{
		Init();
		if (tuningRequired)
		{
			for (Int32 i = 0; i < _tryCount && !_tuningComplete && _nextCharSize > ScaleDelta; i++)
			{
				_charSize = _nextCharSize;
				_nextCharSize = (_charSize - ScaleDelta);
				_textMesh.characterSize = _nextCharSize;
				Vector3 curentSize = _textMeshRenderer.bounds.size;
				Vector3 rectSize = new Vector3(_rectTrans.rect.width, 0, _rectTrans.rect.height);
				_tuningComplete = InBound(rectSize, curentSize);
			}

		}
		// Returns the fitting size now set on the TextMesh; if no tuning is needed it returns the
		// original size.
		return _nextCharSize;
	}

	private Boolean InBound(Vector3 outside, Vector3 inside)
	{
		Boolean result = (outside.x >= inside.x) && (outside.z >= inside.z);
		return result;
	}
}
