// The web client's start: asks the server for the page's content (CreateContent, with the page's
// content type as the event type) and applies the answer: HTML blocks into the elements they name,
// then the client models of its scripts, each drawn with the DevExtreme widgets it names (jQuery
// and DevExtreme come from the page, Index.cshtml), then the navigation it asks for (a partial one
// names the content the answer holds, so it only changes the address). The widgets send their
// events back (HandleEvent) and their answers are applied the same way. An error answer is the
// server's error page and replaces the document.
const token = document.querySelector('meta[name="request-verification-token"]')?.content ?? '';
const startup = window.briritorStartup ?? {};
let sessionId = '';

const theme = document.createElement('link');
theme.rel = 'stylesheet';
theme.href = '/lib/devextreme-dist/css/dx.light.css';
document.head.querySelector('link[rel="stylesheet"]').before(theme);

async function post(action, body) {
    const response = await fetch(action, {
        method: 'POST',
        headers: {
            'Content-Type': 'application/json',
            'RequestVerificationToken': token,
            'X-briritor-sessionid': sessionId
        },
        body: JSON.stringify(body)
    });
    sessionId = response.headers.get('X-briritor-sessionid') ?? sessionId;
    const text = await response.text();
    if (!response.ok || !(response.headers.get('Content-Type') ?? '').includes('json')) {
        document.open();
        document.write(text);
        document.close();
        return null;
    }
    return text ? JSON.parse(text) : {};
}

function start() {
    return post('/Briritor/CreateContent', { type: startup.contentType, url: window.location.href, urlQuery: window.location.search })
        .then(apply);
}

function send(event) {
    return post('/Briritor/HandleEvent', event).then(apply);
}

function apply(answer) {
    for (const block of answer?.html ?? []) {
        const element = document.getElementById(block.sourceid);
        if (!element) continue;
        if (block.inserttype === 'outer') element.outerHTML = block.content;
        else if (block.inserttype === 'outer-keep-style') keepStyle(element, block.content);
        else if (block.inserttype === 'inner') element.innerHTML = block.content;
        else element.insertAdjacentHTML('beforeend', block.content);
    }
    if (answer?.pageTitle) document.title = answer.pageTitle;
    for (const script of answer?.script ?? []) {
        draw[script.scriptType]?.(script.content);
    }
    for (const navigation of answer?.navigation ?? []) {
        if (!navigation.href) continue;
        if (navigation.navigateTo === 'same-window') window.location.assign(navigation.href);
        else if (navigation.navigateTo === 'replace') window.location.replace(navigation.href);
        else if (navigation.navigateTo === 'partial') history.pushState(null, '', navigation.href);
        else if (navigation.navigateTo === 'partial-replace') history.replaceState(null, '', navigation.href);
        else window.open(navigation.href);
    }
    return answer;
}

// The element a model names; one that the answer's HTML holds no place for is made in parent.
function place(id, parent) {
    let element = document.getElementById(id);
    if (!element && id && parent) {
        element = document.createElement('div');
        element.id = id;
        parent.append(element);
    }
    return element;
}

// An element replaced by the given HTML, whose element keeps the replaced one's style (a
// control's update).
function keepStyle(element, html) {
    const style = element.getAttribute('style');
    const template = document.createElement('template');
    template.innerHTML = html;
    const replacement = template.content.firstElementChild;
    if (replacement && style) replacement.setAttribute('style', style);
    element.replaceWith(template.content);
}

// The login field names are the first two of eData; each character of a value is sent after ten
// others (EncryptedLoginData.DecryptString reads every eleventh).
function scramble(value) {
    const letters = 'abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789';
    const random = () => Array.from(crypto.getRandomValues(new Uint8Array(10)), b => letters[b % letters.length]).join('');
    return (value ?? '').split('').map(c => random() + c).join('');
}

// A menu or toolbar item's command: the data set's action (the item's command is its operation).
function command(item) {
    if (item?.command && !item.items?.length) send({ type: 'Action', subtype: item.command, sender: item.senderId, buttonId: item.id });
}

// A toolbar's items (widget and options each), with the events they send.
function toolbarItems(items, clickEventName) {
    return (items ?? []).map(item => {
        const options = { ...item.options };
        const click = buttonId => buttonId && send({ type: clickEventName, buttonId });
        switch (item.widget) {
            case 'dxMenu':
                options.onItemClick = e => clickEventName ? click(e.itemData.id) : command(e.itemData);
                break;
            case 'dxDropDownButton':
                Object.assign(options, { keyExpr: 'key', displayExpr: 'value' });
                options.onItemClick = e => click(e.itemData.key);
                break;
            case 'dxSelectBox':
                options.onItemClick = e => click(e.itemData[options.valueExpr ?? 'id']);
                break;
            case 'dxButton':
                options.onClick = () => clickEventName ? click(options.id) : command(options);
                break;
        }
        return { ...item, options };
    });
}

// A message dialog: a popup with the message; its buttons close it, and the close sends the
// dialog's close event with the button's command as the result.
function messageDialog(model) {
    const host = document.createElement('div');
    (document.getElementById(model.containerId) ?? document.body).append(host);
    let result = '';
    const popup = $(host).dxPopup({
        ...model.options,
        visible: true,
        contentTemplate: () => $('<div>').html(model.contentHtml ?? ''),
        toolbarItems: (model.options?.toolbarItems ?? []).map(item => ({
            ...item,
            options: { ...item.options, onClick: () => { result = item.options?.command ?? ''; popup.hide(); } }
        })),
        onHidden: async () => {
            popup.dispose();
            host.remove();
            if (model.closeEventTypeName) await send({ type: model.closeEventTypeName, result });
            if (model.reloadOnClose) await start();
        }
    }).dxPopup('instance');
}

// A sub-view: a popup with the given options over the page, holding its content HTML and its
// view's client models drawn in it as the page draws a view; its toolbars' menu items send their
// event with their sender (the notification box's Mark all as read, View all); its close sends
// the sub-view's close event with the view as sender.
function subView(model) {
    const host = place(model.containerId, document.body);
    const popup = $(host).dxPopup({
        ...model.options,
        toolbarItems: (model.options?.toolbarItems ?? []).map(item => ({
            ...item,
            options: { ...item.options, onItemClick: e => send({ type: e.itemData.serverEventType, sender: e.itemData.senderId ?? model.viewId }) }
        })),
        visible: true,
        contentTemplate: () => $('<div>').html(model.contentHtml ?? ''),
        onShown: () => model.contentScript && draw.view(model.contentScript),
        onHidden: async () => {
            popup.dispose();
            host.remove();
            for (const [id, f] of fields) if (f.view === model.viewId) fields.delete(id);
            if (model.closeEventTypeName) await send({ type: model.closeEventTypeName, sender: model.viewId });
        }
    }).dxPopup('instance');
}

// A data set (dxTreeList, or dxDataGrid for a flat one): its rows come from the shaping request
// (DS_ShapeData), which the grid sends with its paging, sorting and filtering; a cell's value is
// its value field. A row click opens the row (DS_CellNavigation).
function dataSet(model, element) {
    const { keyExpr, dataSource, ...options } = model.options ?? {};
    const sender = model.presentationObjectId;
    const columns = (options.columns ?? []).map(column => column.isSelectionColumn ? column : { ...column, dataField: column.dataField ?? column.name });
    const store = new DevExpress.data.CustomStore({
        key: keyExpr ?? 'rowId',
        load: async loadOptions => {
            const event = { type: 'DS_ShapeData', sender };
            for (const name of ['skip', 'take', 'requireTotalCount', 'sort', 'filter', 'group', 'totalSummary', 'groupSummary']) {
                const value = loadOptions[name];
                if (value !== undefined && value !== null) event[name] = typeof value === 'object' ? JSON.stringify(value) : String(value);
            }
            const content = (await send(event))?.controlData?.find(d => d.sender === sender)?.content ?? {};
            const rows = (content.data ?? []).map(row => {
                const values = { ...row, cells: {} };
                for (const column of columns) {
                    if (row[column.name] instanceof Object) {
                        values.cells[column.name] = row[column.name];
                        values[column.name] = row[column.name].value;
                    }
                }
                return values;
            });
            return { data: rows, totalCount: content.totalCount ?? rows.length };
        }
    });
    const grid = model.isDataGrid ? 'dxDataGrid' : 'dxTreeList';
    $(element)[grid]({
        ...options,
        columns,
        dataSource: store,
        remoteOperations: options.remoteOperations ?? (model.isDataGrid ? true : { filtering: true, sorting: true, grouping: true }),
        dataStructure: 'plain',
        onEditingStart: e => { e.cancel = !e.data?.cells?.[e.column?.name]?.isEditable; },
        onCellClick: e => {
            if (e.rowType === 'data' && e.data.canNavigate && !e.column?.isSelectionColumn) {
                send({ type: model.cellNavigationServerEventName, sender, row: e.key });
            }
        }
    });
}

// An explorer (a designer's tree): a dxTreeList whose nodes come from the expand event, sent with
// the ids of the nodes to open (the root's is empty); its answer lists them flat, each with its parent.
function explorer(model, element) {
    const { treeListOptions, expandNodePresentationEventType } = model.tree ?? {};
    const sender = model.presentationObjectId;
    $(element).dxTreeList({
        ...treeListOptions,
        dataSource: new DevExpress.data.CustomStore({
            key: treeListOptions?.keyExpr ?? 'id',
            load: async loadOptions => {
                const answer = await send({ type: expandNodePresentationEventType, sender, nodes: loadOptions.parentIds ?? [''] });
                return answer?.controlData?.find(d => d.sender === sender)?.items ?? [];
            }
        })
    });
}

// The values of the views' controls, by control id, each with its view: what a submit sends.
const fields = new Map();

// A control's value, read when its view is submitted.
function field(model, view, value) {
    fields.set(model.containerId, { view, value });
}

// A view's submit (a button marked submit): Control_Submit with the view as sender, the button's
// id and the values of the view's controls as data, each its id and val (ControlDataSubmitHelper
// reads them: a combo's or radio group's chosen index, a text box's text, a generic list's rows).
function submit(view, buttonId) {
    const data = [...fields].filter(([, f]) => f.view === view && f.value() !== undefined)
        .map(([id, f]) => ({ id, val: f.value() }));
    return send({ type: 'Control_Submit', sender: view, buttonId, data });
}

// A generic list: its groups' rows, each drawn with its cells (texts and check boxes); its value
// is every row with the state of its check boxes (rowId, switches: each check box's id and value).
function genericList(model, element) {
    const rows = (model.groups ?? []).flatMap(group => group.rows ?? []);
    const states = new Map(rows.flatMap(row => (row.cells ?? []).filter(cell => cell.type === 'CheckBox').map(cell => [cell.containerId, cell.options?.value ?? false])));
    $(element).dxList({
        items: rows,
        focusStateEnabled: false,
        activeStateEnabled: false,
        itemTemplate: row => {
            const item = $('<div class="briritor-generic-list-row">');
            for (const cell of row.cells ?? []) {
                if (cell.visible === false) continue;
                if (cell.type === 'CheckBox') {
                    $('<div>').appendTo(item).dxCheckBox({
                        ...cell.options,
                        value: states.get(cell.containerId),
                        disabled: row.disabled || cell.disabled,
                        onValueChanged: e => states.set(cell.containerId, e.value)
                    });
                } else {
                    $('<div class="briritor-generic-list-text">').text(cell.options?.label ?? '').attr('title', cell.options?.elementAttr?.title ?? '').appendTo(item);
                }
            }
            return item;
        }
    });
    return () => rows.map(row => ({
        rowId: Number(row.id),
        switches: (row.cells ?? []).filter(cell => states.has(cell.containerId)).map(cell => ({ id: cell.containerId, value: states.get(cell.containerId) }))
    }));
}

// A picture picker: the picture in a drop zone that opens the file dialog; a chosen file goes to
// the upload end point (DataService/UploadFile, the event as its alfa-file-upload-content header)
// as the model's upload event with the picker as sender, whose answer holds the picture now shown;
// the close button sends the model's delete event.
function picturePicker(model, element) {
    $(element).empty();
    const zone = $(`<div class="briritor-picture-zone" id="${model.dropZoneId}">`).appendTo(element);
    const image = $(`<img class="briritor-picture" id="${model.dropZoneImageId}" alt="">`).appendTo(zone);
    const text = $(`<span id="${model.dropZoneTextId}">`).text(model.dropZoneText ?? '').appendTo(zone);
    const close = $(`<div id="${model.closeButtonId}">`).appendTo(element);
    const progress = $(`<div id="${model.uploadProgressId}">`).appendTo(element).dxProgressBar({ visible: false }).dxProgressBar('instance');
    const show = src => {
        image.attr('src', src ?? '').toggle(!!src);
        text.toggle(!src);
        close.toggle(!!src);
    };
    show(model.pictureSrc);
    close.dxButton({ icon: 'close', stylingMode: 'text', onClick: () => send({ type: model.deleteImagePresentationEventName, sender: model.containerId }).then(() => show(null)) });
    $('<div>').appendTo(element).dxFileUploader({
        dialogTrigger: zone[0],
        dropZone: zone[0],
        visible: false,
        multiple: false,
        uploadMode: 'instantly',
        uploadUrl: '/DataService/UploadFile',
        allowedFileExtensions: model.allowedFileExtensions ?? [],
        maxFileSize: model.maxFileSize ?? 0,
        invalidMaxFileSizeMessage: model.invalidMaxFileSizeMessage,
        uploadHeaders: {
            'RequestVerificationToken': token,
            'X-briritor-sessionid': sessionId,
            'alfa-file-upload-content': JSON.stringify({ type: model.uploadPresentationEventName, sender: model.containerId }),
            'alfa-file-upload-url': window.location.href
        },
        onUploadStarted: () => progress.option({ visible: true, value: 0 }),
        onProgress: e => progress.option('value', e.bytesLoaded / e.bytesTotal * 100),
        onUploaded: e => {
            progress.option('visible', false);
            const answer = apply(JSON.parse(e.request.responseText || '{}'));
            const result = answer?.controlData?.find(d => d.sender === model.containerId);
            if (result?.isValid) show(result.pictureSrc);
        },
        onValueChanged: e => {
            const file = e.value?.[0];
            if (file && model.maxFileSize && file.size > model.maxFileSize) DevExpress.ui.notify(model.invalidMaxFileSizeMessage, 'error', 3000);
        }
    });
}

// A notification box: a tab panel, a tab per group holding the group's entries as the server
// renders them; choosing a tab sends the box's group event with the group's id as data, and an
// entry's mark-as-read element sends the box's mark-as-read event with the entry's id as data,
// each with the view as sender.
function notificationsBox(model, element, view) {
    const { items, ...options } = model.options ?? {};
    $(element).dxTabPanel({
        ...options,
        items: (items ?? []).map(({ template, ...item }) => ({ ...item, html: template })),
        itemTemplate: item => $('<div>').html(item.html ?? ''),
        onSelectionChanged: e => e.addedItems[0] && send({ type: model.tabSelectionChangedServerEventName, sender: view, data: e.addedItems[0].id })
    });
    $(element).off('click.briritor').on('click.briritor', model.markAsReadElementCssSelector, e => {
        const id = $(e.currentTarget).closest(`[${model.itemIdAttributeName}]`).attr(model.itemIdAttributeName);
        if (id) send({ type: model.markItemAsReadServerEventName, sender: view, data: id });
    });
}

// The controls of a view: a presentation control's toolbar and presentation object, in places
// made in the element of its presentation object; a sub-view's input controls (combo, radio
// group, text box, generic list, picture picker) and buttons, in places made in the view's element,
// each holding its value for the view's submit; a notification box.
function control(model, parent) {
    // the view the control belongs to: its model's, else the element it is drawn in
    const view = model?.parentContainerId ?? parent?.id;
    switch (model?.type) {
        case 'ComboBox': {
            const box = $(place(model.containerId, parent)).dxSelectBox({ ...model.options }).dxSelectBox('instance');
            field(model, view, () => box.option('value') == null ? undefined : Number(box.option('value')));
            break;
        }
        case 'RadioGroup': {
            const group = $(place(model.containerId, parent)).dxRadioGroup({ items: model.items ?? [], valueExpr: 'key', displayExpr: 'value', value: model.value }).dxRadioGroup('instance');
            field(model, view, () => group.option('value') == null ? undefined : Number(group.option('value')));
            break;
        }
        case 'TextInput': {
            const box = $(place(model.containerId, parent)).dxTextBox({ ...model.options }).dxTextBox('instance');
            field(model, view, () => box.option('value') ?? '');
            break;
        }
        case 'GenericList':
            field(model, view, genericList(model, place(model.containerId, parent)));
            break;
        case 'PicturePicker':
            picturePicker(model, place(model.containerId, parent));
            break;
        case 'EventNotificationsBox':
            notificationsBox(model, place(model.containerId, parent), view);
            break;
        case 'Button': {
            $(place(model.containerId, parent)).dxButton({ ...model.options, onClick: () => model.submit && submit(view, model.containerId) });
            break;
        }
        case 'presentation-control': {
            const element = document.getElementById(model.presentationObject?.presentationObjectId) ?? parent;
            control(model.toolbar, element);
            control(model.presentationObject, element);
            break;
        }
        case 'presentation-toolbar':
            $(place(model.containerId, parent)).dxToolbar({ ...model.content, items: toolbarItems(model.content?.items) });
            break;
        case 'Presentation':
            if (model.clientPresentationType === 'hierarchyDataSet') dataSet(model, place(model.containerId, parent));
            else if (model.clientPresentationType === 'explorer') explorer(model, place(model.tree?.containerId, place(model.containerId, parent)));
            break;
    }
}

const draw = {
    'login': model => {
        const [userField, passwordField] = (model.eData ?? '').split(';');
        const inputs = [];
        const login = () => post('/Briritor/HandleEvent', {
            type: 'Login',
            [userField]: scramble(inputs[0]?.option('value')),
            [passwordField]: scramble(inputs[1]?.option('value'))
        }).then(answer => answer && (answer.html || answer.navigation || answer.script?.some(s => s.scriptType !== 'masthead-commands') ? apply(answer) : apply(answer) && start()));
        for (const item of model.controls ?? []) {
            const element = document.getElementById(item.containerId);
            if (!element) continue;
            if (item.type === 'TextInput') {
                // the user name, then the password
                inputs.push($(element).dxTextBox({ ...item.options, mode: inputs.length === 1 ? 'password' : 'text', onEnterKey: login }).dxTextBox('instance'));
            } else if (item.type === 'Button') {
                $(element).dxButton({ ...item.options, onClick: login });
            }
        }
    },
    'masthead': model => {
        $(place(model.containerId)).dxToolbar({ ...model.content, items: toolbarItems(model.content?.items, model.clickServerEventName) });
    },
    // the masthead's state after an event: the notification button marked while new notifications wait
    'masthead-commands': model => {
        for (const item of model.commands ?? []) {
            if (item.command !== 'update-notifications-status') continue;
            document.querySelectorAll(`${model.containerCssSelector} ${item.notificationButtonSelector}`).forEach(button => button.classList.toggle(item.cssClass, item.isAddCssClass));
        }
    },
    'breadcrumb': model => {
        const element = place(model.containerId);
        if (!element) return;
        const steps = document.createElement('div');
        steps.className = 'briritor-breadcrumb';
        for (const step of model.steps ?? []) {
            const item = document.createElement(step.clickable ? 'a' : 'span');
            item.className = 'briritor-breadcrumb-step';
            item.textContent = step.title;
            if (step.clickable) {
                item.href = step.url;
                item.onclick = e => { e.preventDefault(); send({ type: 'NavigateAppLink', arg: step.url }); };
            }
            steps.append(item);
        }
        element.replaceChildren(steps);
    },
    'mainnavigationmenu': model => {
        $(place(model.containerId)).dxTreeView({
            ...model.treeViewOptions,
            items: model.items ?? [],
            onItemClick: e => e.itemData.command && send({ type: 'NavigateAppLink', arg: e.itemData.command })
        });
    },
    'view': model => {
        const element = place(model.containerId);
        for (const item of model.controls ?? []) control(item, element);
    },
    // a submit's answer: the view's controls drawn again in the places its HTML gives them
    'control-update': model => {
        const element = document.getElementById(model.viewID);
        for (const item of model.controls ?? []) control(item, element);
    },
    'message-dialog': messageDialog,
    'sub-view': subView,
    // the server keeps a navigation's view back until the client asks for it (a Navigate button,
    // a row that opens its item)
    'ExecutePendingEvent': () => send({ type: 'ExecutePendingEvent' })
};

start();
