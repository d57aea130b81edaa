/*
 * Adds AutoCAD commands that link drawings to jobs in the job list, using services resolved from
 * the shared ServiceContainer.Container. UploadSelect and CreateNewDrawing read the view model's
 * selected item and require it to be of JobType.Job. UploadCurrentDrawing uses the selected item
 * only when the active drawing has no stored job id. After a successful call to DrawingService,
 * the job list view model is refreshed. Each command shows failures as an AutoCAD alert dialog.
 * ShowMainView keeps one modeless main window per instance of this class, and TestCreate builds
 * two extruded solids from curve-bounded regions.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Microsoft.Extensions.DependencyInjection;
using BelviRen.CadService;
using BelviRen.Ui;
using BelviRen.Ui.Models;
using BelviRen.Ui.Services;
using BelviRen.Ui.ViewModels;
using BelviRen.Ui.Views;
using Exception = System.Exception;

namespace BelviRen.Entry;
public class AddinEntry
{
    /// <summary>
    /// Read once in the constructor from the static container, so every command on this instance
    /// resolves services from that container.
    /// </summary>
    private readonly IServiceProvider Ioc;
    private readonly Document doc;
    private readonly Database db;
    private MainView mainWindow;

    /// <summary>
    /// 构造函数
    /// </summary>
    public AddinEntry()
    {
        Ioc = ServiceContainer.Container;
        // An active document is required here: if MdiActiveDocument is null, reading Database on
        // the next line throws.
        doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
        db = doc.Database;
    }

    [CommandMethod("Test")]
    public void Test()
    {
        var app = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
    }

    [CommandMethod("ShowMainView")]
    public void ShowMainView()
    {
        // A new window is resolved and shown only when none has been shown yet or the last one was
        // closed. Otherwise the existing window is restored from minimized and brought to the
        // front.
        if(mainWindow == null||mainWindow.IsClosed)
        {
            mainWindow = Ioc.GetService<MainView>();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModelessWindow(IntPtr.Zero, mainWindow, true);
        }
        else
        {
            mainWindow.WindowState=System.Windows.WindowState.Normal;
            mainWindow.Activate();
        }
    }

    /// <summary>
    /// UsePickSet keeps entities selected before the command starts available while it runs.
    /// </summary>
    [CommandMethod("UploadSelect", CommandFlags.UsePickSet)]
    public async void UploadSelect()
    {
        try
        {
            JobListViewModel vm= Ioc.GetService<JobListViewModel>(); 
            var selected= vm.SelectedItem;
            // The checks run in order: no selection first, then a selection that is not a Job.
            // Either case shows an alert and ends without calling the service.
            if(selected==null)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("未选中作业");
            }
            else
            {
                if(selected.JobType!=JobType.Job)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("当前选中不是作业");
                }
                else
                {
                    await Ioc.GetService<DrawingService>().CreateSelectionAsync(selected.Id);
                    // Runs only after the awaited service call completes, so the list is reloaded
                    // after the change.
                    await vm.Refresh();
                }
            }
        }
        catch(Exception e)
        {
            // Any exception from the awaited calls ends up here. Because the method is async void,
            // no caller could observe it otherwise.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(e.Message);
        } 
    }

    [CommandMethod("CreateNewDrawing")]
    public async void CreateNewDrawing()
    {
        try
        {
            JobListViewModel vm = Ioc.GetService<JobListViewModel>();
            var selected = vm.SelectedItem;
            if (selected == null)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("未选中作业");
            }
            else
            {
                if (selected.JobType != JobType.Job)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("当前选中不是作业");
                }
                else
                {
                    // CreateNew returns a bool synchronously, and the list is refreshed only when
                    // it returns true.
                    var res=Ioc.GetService<DrawingService>().CreateNew(selected.Id);
                    if(res)
                    {
                        await vm.Refresh();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(e.Message);
        }
    }

    [CommandMethod("UploadCurrentDrawing")]
    public async void UploadCurrentDrawing()
    {
        try
        {
            var service = Ioc.GetService<DrawingService>();
            var cad = Ioc.GetService<CadOperation>();
            JobListViewModel vm = Ioc.GetService<JobListViewModel>();

            // A non-empty stored id means the drawing is already bound to a job, so the selection
            // is ignored and jobId stays null. For example, a stored id "A" gives
            // UploadCurrentDrawingAsync("A", null), while no stored id gives (empty or null,
            // selected.Id).
            var oldJobId= cad.GetXrecordData(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument);
            string jobId=null;
            if(string.IsNullOrEmpty(oldJobId))
            {
                var selected = vm.SelectedItem;
                if (selected == null)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("未选中作业");
                    // Returning here skips both the upload and the refresh.
                    return;
                }
                else
                {
                    if (selected.JobType != JobType.Job)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("当前选中不是作业");
                        return;
                    }
                    else
                    {
                        jobId = selected.Id;
                    }
                }
            }
            
            await service.UploadCurrentDrawingAsync(oldJobId, jobId);
            await vm.Refresh();
        }
        catch (Exception e)
        {
            Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog(e.Message);
        }
    }

    /// <summary>
    /// 测试由弧线和直线生成拉伸实体
    /// </summary>
    public void TestCreate()
    {
        Point3d startPoint = new(0, 0, 0);
        var h = 50;//拉伸高度
        var h1 = 5;//下方拉伸高度
        var hj = 3;//内缩高度直线
        var arcr = 25;//弧线半径
        // Converts degrees to radians, so 72.5° is about 1.265 rad and 287.5° is about 5.018 rad.
        // The arc therefore sweeps 215° around the origin.
        var sAngle = 72.5 * (Math.PI / 180);
        var eAngle = 287.5 * (Math.PI / 180);
        //创建弧线 角度自己调
        using Arc arc = new(startPoint, arcr, sAngle, eAngle);
        //创建直线 需要把点的高度改一下
        using Line startLine = new(new Point3d(arc.StartPoint.X, arc.StartPoint.Y, 0), new Point3d(arc.EndPoint.X, arc.EndPoint.Y, 0));
        //弧线结束点到下一个向内缩进直线和剩下的直线
        Point3d p1 = new(arc.EndPoint.X, arc.EndPoint.Y, h * 0.3 + startPoint.Z);
        // With radius 25, the arc ends near (7.52, -23.84). p1 to p4 form a 3 by 50 rectangle in
        // the vertical plane through that point, running from Z = 15 (h*0.3) down to Z = -35
        // (-h*0.7).
        Point3d p2 = new(arc.EndPoint.X + hj, arc.EndPoint.Y, h * 0.3 + startPoint.Z);
        Point3d p3 = new(arc.EndPoint.X, arc.EndPoint.Y, startPoint.Z - h * 0.7);
        Point3d p4 = new(arc.EndPoint.X + hj, arc.EndPoint.Y, startPoint.Z - h * 0.7);
        using Line hjLine = new(p1, p2);
        using Line hjLine2 = new(p2, p4);
        using Line shijiLine = new(p4, p3);
        using Line shijiLine2 = new(p3, p1);
        //往region添加边
        using DBObjectCollection dbObjs = new()
        {
            startLine,
            arc
        };
        using DBObjectCollection dbObjs2 = new()
        {
            hjLine,
            hjLine2,
            shijiLine,
            shijiLine2
        };
        //生成Region对象
        using Region region = Region.CreateFromCurves(dbObjs)[0] as Region;
        using Region region2 = Region.CreateFromCurves(dbObjs2)[0] as Region;
        //获取当前文档和数据库
        Database acCurDb = Application.DocumentManager.MdiActiveDocument.Database;

        using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
        {
            BlockTable bt = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForWrite) as BlockTable;
            // CurrentSpaceId sends the solids to whichever space is current, model or paper.
            BlockTableRecord ms = acTrans.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
            //创建实体体实例
            Solid3d solid3d1 = new Solid3d();
            // Extrudes the arc-and-chord region by 5 with no taper.
            solid3d1.Extrude(region, h1, 0);//拉伸高度以及拉伸角度
            Solid3d solid3d2 = new Solid3d();
            // The rectangle is extruded by the chord length, 2*25*sin(72.5°) ≈ 47.68, so the slab
            // spans the arc's opening.
            solid3d2.Extrude(region2, startLine.Length, 0);//拉伸高度以及拉伸角度
            //添加到当前空间
            ms.AppendEntity(solid3d1);
            // Each entity is appended to the space first and then registered with the transaction,
            // so it is committed or discarded together with the transaction.
            acTrans.AddNewlyCreatedDBObject(solid3d1, true);

            ms.AppendEntity(solid3d2);
            acTrans.AddNewlyCreatedDBObject(solid3d2, true);
            acTrans.Commit();
        }
    }
}
