using UnityEngine;
using System.Collections.Generic;

public delegate void ButtonClickHandler(ButtonScript button);

public delegate void CardsInputHandler(List<CardScript> cards, Vector3 position);

public delegate void FacebookEventHandler(string data);

/// <summary>
/// Every server event passes its payload as object, and each handler casts it, for example to
/// Giocatore.
/// </summary>
public delegate void DordaNixUniversalServerHanlder(object result);

public delegate void VoidDelegate();

public delegate void WinAdsDelegate(bool activate);
