using System.Runtime.CompilerServices;
using System.Windows;
using Microsoft.Win32;
using TelsaVio.Services;

namespace TelsaVio.ViewModels;

/// <summary>
/// Values follow declared order from 0. Inserting a member shifts later ones.
/// </summary>
public enum AppPage { DieuChinh, HoanChuyen, TocKy, PhienAm, KyThuat, BienSoan }

/// <summary>
/// Normal is 0, so it is the default value.
/// </summary>
public enum StatusKind { Normal, Success, Error }
