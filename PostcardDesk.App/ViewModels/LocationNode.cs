using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PostcardDesk.App.Services;
using PostcardDesk.Core;

namespace PostcardDesk.App.ViewModels;

/// <summary>Un nœud de l'arborescence emplacement → plateaux (avec compteurs).</summary>
public class LocationNode : ObservableObject
{
    public Guid Id { get; }
    public string Name { get; }
    /// <summary>Libellé affiché (avec un retrait visuel pour les emplacements).</summary>
    public string DisplayName { get; }
    public StorageLocationType Type { get; }
    public int? Capacity { get; }
    public Guid? ParentId { get; }
    public int CardCount { get; }
    /// <summary>
    /// Rebuilt on every read, so the label follows the current language. The count itself is fixed
    /// when the node is built.
    /// </summary>
    public string Info => TraysViewModel.TypeLabel(Type) + " · " + L.F("TraysCount", CardCount);
    public ObservableCollection<LocationNode> Children { get; } = new();

    public LocationNode(Guid id, string name, StorageLocationType type, int? capacity, Guid? parentId, int cardCount, string? displayOverride = null)
    {
        Id = id;
        Name = name;
        Type = type;
        Capacity = capacity;
        ParentId = parentId;
        CardCount = cardCount;
        // An override changes only the shown label, and Name keeps the raw value. AsIndented with
        // depth 2 puts six spaces before Name, and its copy starts with empty Children.
        DisplayName = displayOverride ?? name;
    }

    /// <summary>Nœud racine (« Mes plateaux ») qui porte les emplacements de premier niveau.</summary>
    public static LocationNode Root => new(Guid.Empty, L.T("TraysRoot"), StorageLocationType.Unknown, null, null, 0);

    /// <summary>Copie avec le libellé décalé de trois espaces par niveau de profondeur.</summary>
    public LocationNode AsIndented(int depth) => new(
        Id, Name, Type, Capacity, ParentId, CardCount, new string(' ', depth * 3) + Name);
}
