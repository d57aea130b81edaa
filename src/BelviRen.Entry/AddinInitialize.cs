/*
 * Loads the add-in when AutoCAD initializes it as an extension application. It first loads every
 * DLL under this assembly's folder, then makes sure a WPF Application exists and creates the
 * service container. It then adds menus and ribbon tabs from AcadConfig.xml and registers context
 * menus. Ribbon tabs wait for the ribbon's first ItemInitialized event, and both menus and tabs
 * are rebuilt when the WSCURRENT system variable changes. Context menu clicks build a new
 * AddinEntry and call its upload methods directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using SetAutoCADLib.MenuManager.Convert;
using Autodesk.AutoCAD.Windows;
using Autodesk.Windows;
using BelviRen.Ui;
using Exception = System.Exception;

namespace BelviRen.Entry;
class AddinInitialize : IExtensionApplication
{
    private readonly AcadApplication app;
    private readonly Document doc;
    private readonly string dllpath;
    private readonly string dllFolder;
    private ServiceContainer Ioc;

    public AddinInitialize()
    {
        // The "as" cast yields null when the object is not an AcadApplication, and that value is
        // passed on to MenuConvert.AddMenu.
        app = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication as AcadApplication;
        doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
        dllpath = System.Reflection.Assembly.GetExecutingAssembly().Location;
        dllFolder = Path.GetDirectoryName(dllpath);
    }

    void IExtensionApplication.Initialize()
    {
        // Runs first, so the assemblies in the folder are loaded before the WPF, container and
        // menu steps.
        InitDll();

        if (System.Windows.Application.Current == null)
        {
            try
            {
                System.Windows.Application application = new();
                // With OnExplicitShutdown, closing the add-in's last WPF window does not shut down
                // this Application object.
                application.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception autoCADEx)
            {
                System.Windows.MessageBox.Show(autoCADEx.Message);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        Ioc = new ServiceContainer();
        // No drawing may be open yet when the add-in loads at startup.
        doc?.Editor.WriteMessage("\n加载程序中...........\n");
        CreateMenus();
        // The ribbon may not exist yet at load time, so tab creation waits for its first
        // initialized item.
        ComponentManager.ItemInitialized += new EventHandler<RibbonItemEventArgs>(ComponentManager_ItemInitialized);

        AddContextMenu();

        Autodesk.AutoCAD.ApplicationServices.Application.SystemVariableChanged += SystemVariableChanged;

    }

    private void CreateMenus()
    {
        // The same XML file also supplies the ribbon tabs in CreateTabs.
        var menus = MenuConvert.GetXmlMenu(Path.Combine(dllFolder, "AcadConfig.xml"));
        MenuConvert.AddMenu(app, menus);
    }




    private void SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
    {
        try
        {
            // Only a workspace switch triggers a rebuild, and both menus and tabs are added again
            // for the new workspace.
            if (e.Name == "WSCURRENT")
            {
                CreateMenus();
                CreateTabs();
            }
        }
        catch (Autodesk.AutoCAD.Runtime.Exception autoCADEx)
        {
            System.Windows.MessageBox.Show(autoCADEx.Message);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }
    }

    private void AddContextMenu()
    {
        // The first extension appears in the default context menu. The second is registered for
        // the Entity runtime class and appears for selected objects.
        var entityMenu = new ContextMenuExtension() { Title = "云排样2.0" };
        MenuItem drawMenuItem = new("上传当前图纸");
        drawMenuItem.Click += UploadDrawing;
        entityMenu.MenuItems.Add(drawMenuItem);
        Autodesk.AutoCAD.ApplicationServices.Application.AddDefaultContextMenuExtension(entityMenu);

        var blockMenu= new ContextMenuExtension();
        blockMenu.Title= "云排样2.0";
        MenuItem blockMenuItem = new("云排样2.0: 上传选中图形");
        blockMenuItem.Click += UploadBlock;
        blockMenu.MenuItems.Add(blockMenuItem);
        Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Entity)), blockMenu);
    }
    
    private void UploadBlock(object sender, EventArgs e)
    {
        // A new AddinEntry captures the document that is active at click time. UploadSelect is
        // async void, so this handler returns after its first await.
        AddinEntry entry=new AddinEntry();
        entry.UploadSelect();
    }

    private void UploadDrawing(object sender, EventArgs e)
    {
        AddinEntry entry = new AddinEntry();
        entry.UploadCurrentDrawing();
    }

    private void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
    {
        try
        {
            CreateTabs();
            // Unsubscribes only after CreateTabs succeeds. If CreateTabs throws, the handler stays
            // attached and tries again on the next ItemInitialized event.
            ComponentManager.ItemInitialized -= new EventHandler<RibbonItemEventArgs>(ComponentManager_ItemInitialized);
        }
        catch (Autodesk.AutoCAD.Runtime.Exception autoCADEx)
        {
            System.Windows.MessageBox.Show(autoCADEx.Message);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message);
        }
    }

    private void CreateTabs()
    {
        // With no ribbon, nothing is added. The WSCURRENT handler and ItemInitialized can call
        // this method again later.
        if (ComponentManager.Ribbon != null)
        {
            string xmlPath = Path.Combine(dllFolder, "AcadConfig.xml");
            var tabs = RibbonConvert.GetXmlRibbon(xmlPath);
            RibbonExtend.AddTab(ComponentManager.Ribbon, tabs);
        }
    }
    public void Terminate()
    {

    }

    #region 加载插件
    private void InitDll()
    {
        foreach (var dll in GetDllsPath())
        {
            LoadDll(dll);
        }
    }

    private List<string> GetDllsPath() 
        => Directory.GetFiles(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "*.dll", SearchOption.AllDirectories).ToList();

    private void LoadDll(string dllPath)
    {
        try
        {
            if (!File.Exists(dllPath))
            {
                return;
            }

            // Each DLL is loaded separately, and exceptions are swallowed per file, so one DLL
            // that fails to load does not stop the rest.
            System.Reflection.Assembly.UnsafeLoadFrom(dllPath);
        }
        catch (Exception)
        {
        }
    }
    #endregion
}
