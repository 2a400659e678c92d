/*
 * Declares callback signatures for button clicks, server results, parameterless notifications and
 * ad toggling.
 */
using UnityEngine;
using System.Collections.Generic;

public delegate void ButtonClickHandler(ButtonScript button);

public delegate void DordaNixUniversalServerHanlder(object result);

public delegate void VoidDelegate();

public delegate void WinAdsDelegate(bool activate);
