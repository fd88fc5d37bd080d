/*
 * Plans AGV transport tasks for three coater PLCs by reading live PLC signals and comparing them
 * with task, location, route and stock tables in one database context. Z_TBSB_UpTask visits each
 * coater in turn. It reads the coater's work-order flag, quantity, material, process and face-mode
 * values, then sorts the cache racks on its routes into stocked and empty by the AGV PLC's request
 * signal. From that it may create one of three tasks: a feed from the big-roll store into an empty
 * rack, a refill of an empty rack from an upstream rack, or a delivery from a stocked rack to the
 * coater. Each task creation also marks the locations involved as Outing.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using Quartz.Spi;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using DORDEBEX_Core;
using DORDEBEX_Core.Utilities;
using DORDEBEX_Entity.DomainModels;
using DORDEBEX_Services.IRepositories;
using DORDEBEX_Services.Repositories;
using DORDEBEX_Services.Services;
using DORDEBEX_Services;
using TORVOBEX.WCSClient;
using System.Linq;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging.Abstractions;
using System.Net.NetworkInformation;
using DORDEBEX_Common.Tools;
using System.Data;
using Microsoft.EntityFrameworkCore;
using TORVOBEX.WCSController;
using DORDEBEX_Common;
using HslCommunication;

namespace TORVOBEX.Jobs
{
    public partial class EquipmentExecutor : SchedulerExecuteBase//用来实现对一个任务进行串口操作
    {
        /// <summary>
        /// Runs one planning pass over all coaters; any task is written through new repositories on
        /// a fresh VOLContext built for this call.
        /// </summary>
        public static void Z_TBSB_UpTask()
        {
            // Setting the flag to 1 and getting 0 back means no other pass is running; an
            // overlapping call sees 1 and returns at once without doing anything.
            if (Interlocked.Exchange(ref _readZTBUPSignalso, value: 1) == 0)
            {
               
                try
                {
                        // All repositories below share this one context, so their adds and updates
                        // go to the same unit of work and the same transactions.
                        DORDEBEX_Core.EFDbContext.VOLContext dordebex_400Context = new DORDEBEX_Core.EFDbContext.VOLContext();

                        Idt_task_numberRepository tasknumberRep = new dt_task_numberRepository(dordebex_400Context);
                        dt_task_numberService tasknumber = new dt_task_numberService(tasknumberRep);

                    Ibase_ware_locationRepository locRepository = new base_ware_locationRepository(dordebex_400Context);

                      
                    Ibase_routing_tableRepository routeRepository = new base_routing_tableRepository(dordebex_400Context);

                    Idt_agvtaskRepository agvRepository = new dt_agvtaskRepository(dordebex_400Context);
                    Ibill_group_stockRepository groupStockRepository = new bill_group_stockRepository(dordebex_400Context);
                    // The coaters are matched by PLCName, so a name missing from
                    // WCSService.Clients is silently skipped at the null check below.
                    var taskEntity1 = new List<string>();


                    taskEntity1.Add("正极1号涂布机");
                    taskEntity1.Add("正极2号涂布机");
                    taskEntity1.Add("正极3号涂布机");

                    // The AGV-side PLC supplies the request signals for every rack and for the
                    // big-roll store address; it is looked up once and reused for all coaters.
                    var SENDAGV = WCSService.Clients.Find(v => v.PLCName == "正极1号AGV");
                    foreach (var TBSB in taskEntity1)
                    {
                        var plc = WCSService.Clients.Find(v => v.PLCName == TBSB);
                        if (plc != null)
                        {
	                        // Any existing AGV task to or from this coater stops all planning for
	                        // it in this pass, so each coater has at most one task in flight from
	                        // here.
	                        var taskNum1 = agvRepository.FindFirst(f => f.agv_toaddress == plc.PLCDescroption || f.agv_fromaddress == plc.PLCDescroption);
	                        if(taskNum1 == null)
                            {
		                        // The value is compared as text, so only the exact string "False"
		                        // counts as disabled; any other reading continues as enabled.
		                        var gdEnable = plc.ReadValue(ConveyorLineInfoDBName.CanUseWorkOrder.ToString(), plc.PLCDescroption).ToString();
		                        if (gdEnable == "False")
		                        {

			                        GetEquipmentInfo(plc.PLCDescroption, "", "启用工单为：" + gdEnable, "", "");
		                        }
		                        else
		                        {
                                    // OrderQty is later parsed with bool.Parse, so this reading is
                                    // expected to be the text "True" or "False".
                                    var currentQty = plc.ReadValue(ConveyorLineInfoDBName.OrderQty.ToString(), plc.PLCDescroption).ToString();
				                    var batchNo = plc.ReadValue(ConveyorLineInfoDBName.MaterialType.ToString(), plc.PLCDescroption).ToString();

				                    if (batchNo == null)
				                    {
					                    GetEquipmentInfo(plc.PLCDescroption, "", batchNo, "", "");
					                    continue;
				                    }

				                    // An empty process name is reported and skips the coater,
				                    // because later task numbers and reports are built from it.
				                    var processName = plc.ReadValue(ConveyorLineInfoDBName.ProcessName.ToString(), plc.PLCDescroption).ToString();
				                    if (string.IsNullOrEmpty(processName))
				                    {
					                    GetEquipmentInfo(plc.PLCDescroption, "", "", processName, "");
					                    continue;
				                    }

				                    // These readings are parsed with bool.Parse further down; text
				                    // other than "True" or "False" (in any case) throws and ends
				                    // the whole pass in the catch.
				                    var single = plc.ReadValue(ConveyorLineInfoDBName.SingleFaceMode.ToString(), plc.PLCDescroption).ToString();
				                    var double1 = plc.ReadValue(ConveyorLineInfoDBName.DoubleFaceMode.ToString(), plc.PLCDescroption).ToString();
                                    // Every route ending at this coater starts at a cache rack,
                                    // and route_began is that rack's address.
                                    var route = routeRepository.Find(f => f.route_end == plc.PLCDescroption);
				                    var storedHCJ = new List<string>();
				                    var emptyHCJ = new List<string>();
				                    string requestHCJ = "";

		                            foreach (var item in route)
		                            {
					                    // Racks that already have a task heading to them are left
					                    // out of both lists, so they are neither filled again nor
					                    // counted as empty.
					                    var taskNum = agvRepository.FindFirst(f => f.agv_toaddress == item.route_began);

					                    if (taskNum == null)
					                    {
						                    var hcjloc = locRepository.FindFirst(f => f.upper_code == item.route_began || f.down_code == item.route_began);
						                    // Request "2" marks a rack as holding material and "1"
						                    // as empty; any other value leaves the rack out of
						                    // both lists.
						                    requestHCJ = SENDAGV.ReadValue(ConveyorLineInfoDBName.Request.ToString(), item.route_began).ToString();
						                    if (requestHCJ == "2")
						                    {
							                    storedHCJ.Add(item.route_began);
						                    }
						                    else if (requestHCJ == "1" )
						                    {
							                    emptyHCJ.Add(item.route_began);
						                    }
					                    }
		                             }

				                    // The counts are sent after the scan so the reported figures
				                    // match the lists used for the decisions below.
				                    GetEquipmentInfo(plc.PLCDescroption, currentQty, batchNo, processName + "单面模式：" + single + "双面模式" + double1, "有货的缓存架数量是" + storedHCJ.Count() + ";空的缓存架数量是" + emptyHCJ.Count());

				                    // Empty racks are handled first, and filling one of them can
				                    // end the pass before the stocked-rack branch is reached.
				                    if(emptyHCJ.Count() > 0)
				                    {
					                    if (bool.Parse(double1) == true)
					                    {
							                    // Blocks a new big-roll request while a ZJ-to-JJK
							                    // task exists or a "nou"-sourced task to a ZJ rack
							                    // is still open, so only one such feed is pending.
							                    var agvtasknumoflastop = agvRepository.FindFirst(f => f.agv_toaddress.Contains("JJK") && f.agv_fromaddress.Contains("ZJ")
							                    || f.agv_fromaddress == "nou" && f.agv_toaddress.Contains("HCJ") && f.agv_toaddress.Contains("ZJ"));
							                    if (agvtasknumoflastop == null)
							                    {

								                    // The store location is matched by either its lower
								                    // or its upper code; it must exist, because its
								                    // state is read next.
								                    var jjkloc = locRepository.FindFirst(f => f.down_code == "ZJXL-JJK001" || f.upper_code == "ZJSL-JJK001");

								                    // A request value of "1" at the store's lower
								                    // address counts as the roll being ready; both this
								                    // and an Empty location state are needed.
								                    var jjkreqread = SENDAGV.ReadValue(ConveyorLineInfoDBName.Request.ToString(), "ZJXL-JJK001").ToString();
								                    var isArrive = jjkreqread == "1";
								                    if (jjkloc.location_state == LocationStateEnum.Empty.ToString() && isArrive == true)
								                    {
									                    // Serialises this request with any other code that
									                    // locks requestJJK, so two feeds cannot claim the
									                    // same store location at once.
									                    lock (requestJJK)
									                    {
										                    // The new task and both location updates are made
										                    // inside one DbContextBeginTransaction call on the
										                    // shared context.
										                    locRepository.DbContextBeginTransaction(() =>
										                    {
											                    dt_agvtask agvTask = new dt_agvtask
											                    {
												                    agv_materbarcode = "daiding",
												                    agv_barcode = "",
												                    agv_code = "正极1号AGV",
												                    agv_createtime = DateTime.Now,
												                    agv_fromaddress = "nou",
                                                                    agv_grade = 1,
												                    agv_materielid = batchNo,
												                    agv_qty = 1,
												                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1) + '-' + processName.Split('-')[1],
												                    agv_taskstate = WMSTaskStateEnum.WaitStockOut.ToString(),
												                    agv_tasktype = "TaskType_Outbound",
                                                                    agv_toaddress = emptyHCJ[0],
                                                                    agv_userid = "WCS",
												                    agv_worktype = 1
											                    };
																var wrc =null as MESback;

																// The MES request carries the new task number,
																// batch, process and coater; the task number already
																// uses the process name's second '-' segment, so a
																// name without '-' throws and ends the pass.
																wrc = MESAPIInvoke.OutNeedStosk(agvTask.agv_tasknum, null, 1, batchNo,  processName, plc.PLCDescroption);
																// A null MES reply returns an error from the lambda
																// before any location is updated or the task is
																// added.
																if(wrc == null)
                                                                {
																	return WebResponseContent.Instance.Error("正极大极卷库不通过要料申请");
																}

                                                                // Marking the store Outing makes its Empty check
                                                                // fail in later passes, which keeps it from being
                                                                // requested twice.
                                                                jjkloc.location_state = LocationStateEnum.Outing.ToString();
											                    locRepository.Update(jjkloc);

                                                                // The target is always emptyHCJ[0], so only the
                                                                // first empty rack found is filled per pass.
                                                                if (agvTask.agv_toaddress.Contains("HCJ"))
                                                                {
                                                                    var hcjloc1 = locRepository.FindFirst(f => f.down_code == emptyHCJ[0] || f.upper_code == emptyHCJ[0]);
                                                                    hcjloc1.location_state = LocationStateEnum.Outing.ToString();
                                                                    locRepository.Update(hcjloc1);
                                                                }
															
											                    agvRepository.Add(agvTask);
															    WriteLog.Info("Z_TBSB_UpTask").Write("Z_TBSB_UpTask" + agvTask.agv_tasknum + DateTime.Now.ToString(), "Z_TBSB_UpTask");
															    return WebResponseContent.Instance.OK();
										                    });
									                    }
                                                        // After a request attempt the coater is done for
                                                        // this pass, whatever the MES reply was; the
                                                        // stocked-rack branch is skipped.
                                                        continue;
								                    }

							                    }
                                 
				                    }
				                    else if (bool.Parse(single) == true)
				                    {
						                    // The coater barcode must contain '*': the part before
						                    // it is matched against Remark2 and the part after
						                    // against Remark3.
						                    var barcode = plc.ReadValue(ConveyorLineInfoDBName.BarCode.ToString(), plc.PLCDescroption).ToString();
						                    if (string.IsNullOrEmpty(barcode))
						                    {
							                    continue;
						                    }
						                    var refno = barcode.Split('*')[0];
						                    var Model = barcode.Split('*')[1];
						                    // Finds the racks upstream of the first empty rack by
						                    // looking up routes that end at that rack.
						                    var longHCJID = routeRepository.Find(f => f.route_end == emptyHCJ[0]).Select(s => s.route_began).ToList();
						                    var storedlocaion = new List<bill_group_stock>();
						                    for (int i = 0; i < longHCJID.Count(); i++)
						                    {
								                    var hcjloc2 = locRepository.FindFirst(f => f.upper_code == longHCJID[i] || f.down_code == longHCJID[i]);

								                    // A stock row counts only if batch, location and
								                    // both barcode parts all match; the location lookup
								                    // must succeed, because its id is read.
								                    var storedStock = groupStockRepository.FindFirst(f => f.MaterialType == batchNo
								                    && f.location_id == hcjloc2.id && f.Remark2 == refno  && f.Remark3 ==  Model);
								                    if (storedStock != null)
								                    {
									                    storedlocaion.Add(storedStock);
								                    }
                                            }

						                    if (storedlocaion.Count == 0)
						                    {
							                    continue;
						                    }
						                    // With several matches, the row with the highest
						                    // BarCode in descending string order is chosen, e.g.
						                    // "B002" before "B001".
						                    var CBJstock = storedlocaion.OrderByDescending(o => o.BarCode).First();
						                    var islocation = locRepository.FindFirst(f => f.id == CBJstock.location_id);

						                    // A source not in InStock state creates no task, and
						                    // the loop goes on to the stocked-rack check below.
						                    if (islocation.location_state == LocationStateEnum.InStock.ToString())
						                    {
							                    locRepository.DbContextBeginTransaction(() =>
							                    {

                                                    dt_agvtask agvTask = new dt_agvtask
								                    {
									                    agv_materbarcode = CBJstock.BarCode,
									                    agv_barcode = "",
									                    agv_code = "正极1号AGV",
									                    agv_createtime = DateTime.Now,
                                                        agv_fromaddress = islocation.down_code,
                                                        agv_grade = 1,
									                    agv_materielid = batchNo,
									                    agv_qty = 1,
									                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
									                    agv_taskstate = WMSTaskStateEnum.Create.ToString(),
									                    agv_tasktype = "TaskType_Outbound",
                                                        agv_toaddress = emptyHCJ[0],
                                                        agv_userid = "WCS",
									                    agv_worktype = 1,
								                    };
							                  
								                    agvRepository.Add(agvTask);
													WriteLog.Info("Z_TBSB_UpTask").Write("Z_TBSB_UpTask" + agvTask.agv_tasknum + CBJstock.BarCode + DateTime.Now.ToString(), "Z_TBSB_UpTask");
													islocation.location_state = LocationStateEnum.Outing.ToString();
								                    locRepository.Update(islocation);

                                                    // Both the source and the target rack become Outing,
                                                    // so neither is picked again while this transfer
                                                    // runs.
                                                    var hcjloc1 = locRepository.FindFirst(f => f.upper_code == emptyHCJ[0] || f.down_code == emptyHCJ[0]);
                                                    hcjloc1.location_state = LocationStateEnum.Outing.ToString();
                                                    locRepository.Update(hcjloc1);

                                                    return WebResponseContent.Instance.OK();
							                    });
							                    // Ends the loop over coaters, so no later coater is
							                    // planned in this pass.
							                    break;
						                    }
                                    }
				                    }



				                    // Reached when there are no empty racks, or when the
				                    // empty-rack branch created nothing.
				                    if (storedHCJ.Count() > 0)
				                    {
					                    // The OrderQty text is read as a flag here; only "True"
					                    // (any case) lets material be delivered to the coater.
					                    if (bool.Parse(currentQty) == true)
					                    {
							                    // Exactly two and exactly one stocked racks are
							                    // handled; any other count creates no task.
							                    if (storedHCJ.Count() == 2)
							                    {
								                    var storedlocaion = new List<bill_group_stock>();
								                    var CBJstock = new bill_group_stock();
								                    var newtask = new dt_agvtask();
								                    var islocation = new base_ware_location();

								                    for (int i = 0; i < storedHCJ.Count(); i++)
								                    {
									                    // A rack location must exist for each code, because
									                    // its id is used in the stock query.
									                    var hcjloc = locRepository.FindFirst(f => f.upper_code == storedHCJ[i] || f.down_code == storedHCJ[i]);
									                    CBJstock = groupStockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == hcjloc.id);
									                    if (CBJstock != null)
									                    {
										                    storedlocaion.Add(CBJstock);
									                    }
								                    }

								                    // When neither rack holds stock of this batch, the
								                    // coater is skipped.
								                    if (storedlocaion.Count() <= 0)
								                    {
									                    continue;
								                    }
								                    else
								                    {
									                    // The highest barcode is picked again. The task
									                    // starts from that rack's code in the request list.
									                    var TBstock = storedlocaion.OrderByDescending(o => o.BarCode).First();
									                    islocation = locRepository.FindFirst(f => f.id == TBstock.location_id);
									                    newtask.agv_materbarcode = TBstock.BarCode;
								                    }

								                    // Uses the request-list code that equals either of
								                    // the chosen location's codes, so the source is the
								                    // address the AGV PLC reported.
								                    newtask.agv_fromaddress = storedHCJ.Find(c => c == islocation.upper_code || c == islocation.down_code);

								                    newtask.agv_barcode = "";
								                    newtask.agv_code = "正极1号AGV";
								                    newtask.agv_createtime = DateTime.Now;
								                    newtask.agv_grade = 1;
								                    newtask.agv_materielid = batchNo;
								                    newtask.agv_qty = 1;
								                    // Unlike the big-roll feed, this number has no
								                    // process suffix.
								                    newtask.agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1);
								                    newtask.agv_taskstate = WMSTaskStateEnum.Create.ToString();
								                    newtask.agv_tasktype = "TaskType_Outbound";
								                    newtask.agv_toaddress = plc.PLCDescroption;
								                    newtask.agv_userid = "WCS";
								                    newtask.agv_worktype = 1;

								                    // This add and the update below are not wrapped in
								                    // DbContextBeginTransaction, unlike the two
								                    // empty-rack paths.
								                    agvRepository.Add(newtask);
													WriteLog.Info("Z_TBSB_UpTask").Write("Z_TBSB_UpTask" + newtask.agv_tasknum + "\t" + DateTime.Now.ToString(), "Z_TBSB_UpTask");
													//流道继续申请物料
													islocation.location_state = LocationStateEnum.Outing.ToString();
								                    locRepository.Update(islocation);
								                    // One delivery ends the pass for all remaining
								                    // coaters.
								                    break;
							                    }

							                    else if (storedHCJ.Count() == 1)
							                    {
								                    var CBJstock = new bill_group_stock();

								                    // With one stocked rack too, the task starts from
								                    // the rack code reported in the request list.
								                    var hcjloc = locRepository.FindFirst(f => f.upper_code == storedHCJ[0] || f.down_code == storedHCJ[0]);
								                    // Stock must match the batch and this rack's
								                    // location; without it no task is made and the next
								                    // coater is checked.
								                    CBJstock = groupStockRepository.FindFirst(f => f.MaterialType == batchNo && f.location_id == hcjloc.id);

								                    if (CBJstock != null)
								                    {
								
									                    dt_agvtask agvTask = new dt_agvtask
									                    {
										                    agv_materbarcode = CBJstock.BarCode,
										                    agv_barcode = "",
										                    agv_code = "正极1号AGV",
										                    agv_createtime = DateTime.Now,
										                    agv_fromaddress = storedHCJ[0],
										                    agv_grade = 1,
										                    agv_materielid = batchNo,
										                    agv_qty = 1,
										                    agv_tasknum = "KH-" + tasknumber.GetTaskNumber(tasknumberRep, 1),
										                    agv_taskstate = WMSTaskStateEnum.Create.ToString(),
										                    agv_tasktype = "TaskType_Outbound",
										                    agv_toaddress = plc.PLCDescroption,
										                    agv_userid = "WCS",
										                    agv_worktype = 1,
									                    };
										                    agvRepository.Add(agvTask);
											                    WriteLog.Info("Z_TBSB_UpTask").Write("Z_TBSB_UpTask" + agvTask.agv_tasknum + "\t" + DateTime.Now.ToString(), "Z_TBSB_UpTask");
											                    //流道继续申请物料
											                    hcjloc.location_state = LocationStateEnum.Outing.ToString();
										                    locRepository.Update(hcjloc);
										                    // As in the two-rack case, one delivery ends the
										                    // loop over coaters.
										                    break;


								                    }
							                    }

					                    }


				                    }
		                        }
	                        }
                        }
                       
                    } 
                }
                catch (Exception ex)
                {
                        // Any exception, from a PLC read, a parse or a database call, ends the
                        // whole pass; only its message is logged.
                        WriteLog.Info("Z_TBSB_UpTask").Write("Z_TBSB_UpTask" + ex.Message + "\t" + DateTime.Now.ToString(), "Z_TBSB_UpTask");
                }
                finally
                {
                    // Clearing the flag in finally lets the next call run, even after an
                    // exception.
                    Interlocked.Exchange(ref _readZTBUPSignalso, 0);
		        }


			}

		}
    }

}
