/*
 * Collects the renderers under a set of game objects that are enabled at wake-up, then hides them
 * straight away. Show and Hide then toggle only that captured set, and a flag makes repeated calls
 * do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace jalmebex
{
  public class RendererHider : MonoBehaviour
  {
    [SerializeField]
    private GameObject[] _gameObjects;

    private Renderer[] _renderers;
    private bool _showing = true;

    private void Awake()
    {
      CollectRenderers();
      Hide();
    }

    private void CollectRenderers()
    {
      List<Renderer> listRenderers = new List<Renderer>();
      for(int i = 0; i < _gameObjects.Length; ++i)
      {
        Renderer[] rs = _gameObjects[i].GetComponentsInChildren<Renderer>();
        // Renderers already disabled at Awake are left out, so Show never turns on one that
        // started hidden.
        for(int j = 0; j < rs.Length; ++j)
          if(rs[j].enabled)
            listRenderers.Add(rs[j]);
      }
      _renderers = listRenderers.ToArray();
    }

    public void Hide()
    {
      if(_showing)
      {
        for(int i = 0; i < _renderers.Length; ++i)
        {
          _renderers[i].enabled = false;
        }
        _showing = false;
      }
    }

    public void Show()
    {
      if (!_showing)
      {
        for(int i = 0; i < _renderers.Length; ++i)
        {
          _renderers[i].enabled = true;
        }
        _showing = true;
      }
    }
  }
}
