/*
 * Passes the static ad result events of AdvertisementHelper on to handlers stored on one instance.
 * The constructor subscribes three private callbacks, and each one invokes its stored handler only
 * if one is set. Each public event holds at most one handler. CleanCallbacks, or the finalizer,
 * drops those handlers together with the static subscriptions.
 */
using Budge;

using Budge.Advertisements;
using Budge.Advertisements.Services;

using System;

using UnityEngine;

namespace TelraTia.BBDrift.Common
{
  public class AdvertisementCallbacks
  {
    /// <summary>
    /// Adding a handler replaces any earlier one instead of adding to it. Removing clears the
    /// handler whatever delegate is passed. The other two events behave the same way.
    /// </summary>
    public event Action OnAdSuccess
    {
      add { m_OnAdSuccess = value; }
      remove { m_OnAdSuccess = null; }
    }
    public event Action OnAdFailure
    {
      add { m_OnAdFailure = value; }
      remove { m_OnAdFailure = null; }
    }
    public event Action<AdRewardInfo.eRewardResult, AdRewardInfo> OnAdRewardResult
    {
      add { m_OnAdRewardResult = value; }
      remove { m_OnAdRewardResult = null; }
    }

    private Action m_OnAdSuccess;
    private Action m_OnAdFailure;
    private Action<AdRewardInfo.eRewardResult, AdRewardInfo> m_OnAdRewardResult;

    public AdvertisementCallbacks()
    {
      RegisterCallbacks();
    }
    ~AdvertisementCallbacks()
    {
      CleanCallbacks();
    }

    /// <summary>
    /// Calling this again without CleanCallbacks in between subscribes each callback a second time,
    /// so every static event would reach the stored handler twice.
    /// </summary>
    public void RegisterCallbacks()
    {
      AdvertisementHelper.OnAdSuccess += OnAdSuccessCallback;
      AdvertisementHelper.OnAdFailure += OnAdFailureCallback;
      AdvertisementHelper.OnAdRewardResult += OnAdRewardResultCallback;
    }

    /// <summary>
    /// Unsubscribes and also drops the stored handlers, so after RegisterCallbacks the handlers
    /// must be assigned again.
    /// </summary>
    public void CleanCallbacks()
    {
      AdvertisementHelper.OnAdSuccess -= OnAdSuccessCallback;
      AdvertisementHelper.OnAdFailure -= OnAdFailureCallback;
      AdvertisementHelper.OnAdRewardResult -= OnAdRewardResultCallback;

      m_OnAdSuccess = null;
      m_OnAdFailure = null;
      m_OnAdRewardResult = null;
    }

    /// <summary>
    /// The null check lets the static event fire safely when no handler is assigned. The other two
    /// callbacks follow the same pattern.
    /// </summary>
    private void OnAdSuccessCallback()
    {
      if (m_OnAdSuccess != null)
      {
        m_OnAdSuccess.Invoke();
      }
    }

    private void OnAdFailureCallback()
    {
      if (m_OnAdFailure != null)
      {
        m_OnAdFailure.Invoke();
      }
    }

    private void OnAdRewardResultCallback(AdRewardInfo.eRewardResult result, AdRewardInfo info)
    {
      if (m_OnAdRewardResult != null)
      {
        m_OnAdRewardResult.Invoke(result, info);
      }
    }
  }
}
